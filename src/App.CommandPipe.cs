using Avalonia;
using Avalonia.Data.Core.Plugins;
using System.Linq;
using Avalonia.Markup.Xaml;
using ULauncher.ViewModels;

namespace ULauncher;

public partial class App : Application
{
    // The update check and the ULauncher_Pipe command server, beside the main window OpenMainWindow opened.
    private void StartCommandServer()
    {
        // Bind VersionChecker after the app framework has been initialized.
        _ = ULauncher.Utils.ProjectUpdateChecker.Instance;

        // Ensure MainWindow is created and bound
        if (ApplicationLifetime is Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The cast throws unless the main window exists and its DataContext is a
            // MainWindowViewModel.
            var main = (MainWindowViewModel)desktop.MainWindow!.DataContext!;
            desktop.Exit += (s, e) => ULauncher.Utils.ProjectUpdateChecker.Instance.Dispose();
            ServeCommandPipe(main);
        }
    }

    /// <summary>
    ///     The pipe ULauncher_Pipe: the line "install &lt;steam app id&gt;" from another process adds that game, as an
    ///     install:// link does.
    /// </summary>
    public static void ServeCommandPipe(MainWindowViewModel main)
    {
        // Named pipe server to receive CLI commands from other processes.
        try
        {
            // A background loop that never ends. Only one server instance exists at a time, so a
            // second client waits until the current connection is finished.
            System.Threading.Tasks.Task.Run(async () =>
            {
                var pipeName = "ULauncher_Pipe";
                while (true)
                {
                    // Disposing the server after each client frees the pipe name for the next
                    // instance.
                    using (var server = new System.IO.Pipes.NamedPipeServerStream(pipeName, System.IO.Pipes.PipeDirection.In, 1, System.IO.Pipes.PipeTransmissionMode.Byte, System.IO.Pipes.PipeOptions.Asynchronous))
                    {
                        try
                        {
                            await server.WaitForConnectionAsync();
                            using (var sr = new System.IO.StreamReader(server))
                            {
                                // Only the first line of a connection is read, and the rest is
                                // dropped.
                                var line = await sr.ReadLineAsync();
                                if (!string.IsNullOrEmpty(line))
                                {
                                    var parts = line.Split(' ');
                                    // "install 570" gives id "570". Words after the id are
                                    // ignored, and a bare "install" does nothing.
                                    if (parts.Length >= 1 && parts[0] == "install" && parts.Length >= 2)
                                    {
                                        var id = parts[1];
                                        // The install runs on the UI thread because it works on
                                        // the view model bound to the window.
                                        Avalonia.Threading.Dispatcher.UIThread.Post(async () =>
                                        {
                                            await ULauncher.Utils.CommandLineInstallHandler.TryInstallAppByIdAsync(id, main);
                                        });
                                    }
                                }
                            }
                        }
                        catch (System.IO.IOException)
                        {
                            // a client that broke off mid-line: the next one is served
                        }
                    }
                }
            });
        }
        catch { }
    }
}
