/*
 * Logs how long startup took. The constructor subscribes to the static LoadFinished event, and its
 * handler logs the milliseconds since Program.StartTime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ULauncher.ViewModels;
using Velopack;

#pragma warning disable CS4014

namespace ULauncher;

public partial class App : Application
{
    public App()
    {
        LoadFinished += OnLoadFinish;
    }

    /// <summary>
    /// The cast throws unless the app runs under the classic desktop lifetime.
    /// </summary>
    public static Window MainWindow => ((IClassicDesktopStyleApplicationLifetime)Current!.ApplicationLifetime!).MainWindow!;

    /// <summary>Raised once the launcher's first window is up; Program.Main waits for it.</summary>
    public static event EventHandler? LoadFinished;

    private void OnLoadFinish(object? sender, EventArgs e)
    {
        ULauncher.Services.FileLoggerService.LogInfo($"Launcher loaded in {(DateTime.Now - Program.StartTime).TotalMilliseconds:F0} ms");
    }
}
