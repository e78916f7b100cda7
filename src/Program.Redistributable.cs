/*
 * Downloads the x64 Visual C++ redistributable into the temp folder, runs it elevated in passive
 * mode, and reports the result in a native Windows message box. The async HttpClient calls are
 * blocked on synchronously. Any exception thrown by the download, the launch or the exit-code
 * check ends in one catch, which shows an error box instead of rethrowing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Avalonia;
using Velopack;
using System.Net.Http;
using System.Runtime;
using System.IO.Compression;

namespace ULauncher;
static partial class Program
{
    /// <summary>The folder the launcher runs from.</summary>
    public static string? BaseDirectory => AppContext.BaseDirectory;

    [DllImport("user32.dll", EntryPoint = "MessageBox", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern int MessageBox(IntPtr hWnd, string text, string caption, uint type);

private static void InstallRedistributable()
{
    try
    {
        string downloadUrl = "https://aka.ms/vs/17/release/vc_redist.x64.exe";
        string tempPath = Path.Combine(Path.GetTempPath(), "vc_redist.x64.exe");
        
        using (HttpClient httpClient = new HttpClient())
        {
            HttpResponseMessage response = httpClient.GetAsync(downloadUrl).GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode();
            // FileMode.Create overwrites a file of the same name left by an earlier run.
            using (FileStream fileStream = new FileStream(tempPath, FileMode.Create))
            {
                response.Content.CopyToAsync(fileStream).GetAwaiter().GetResult();
            }
        }

        ProcessStartInfo startInfo = new ProcessStartInfo
        {
            FileName = tempPath,
            Arguments = "/install /passive /norestart",
            UseShellExecute = true,
            Verb = "runas"
        };
        
        using Process? installer = Process.Start(startInfo);
        // Process.Start may return null. In that case nothing is waited on and no exit code is
        // checked, so the success box is still shown.
        installer?.WaitForExit();
        // 3010: installed, Windows completes it at its next restart
        if (installer is not null && installer.ExitCode is not (0 or 3010))
            throw new InvalidOperationException($"The installer exited with code {installer.ExitCode}.");
        
        MessageBox(IntPtr.Zero, 
                  "Installation completed. Please restart the application.",
                  "Dependency Installed",
                  0x00000040);
    }
    catch (Exception ex)
    {
        // 0x10 is the Win32 error-icon flag. The success box above uses 0x40, the information
        // icon.
        MessageBox(IntPtr.Zero, 
                  $"Failed to install dependency: {ex.Message}\nPlease install Microsoft Visual C++ Redistributable (x64) manually.",
                  "Installation Failed",
                  0x00000010);
    }
}
}
