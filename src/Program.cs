using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Avalonia;
using Velopack;
using ULauncher.ViewModels;
using Accounts = ULauncher.Actions.Accounts;

namespace ULauncher;

/// <summary>
///     The main class for the application.
/// </summary>
internal static partial class Program
{
    /// <summary>
    /// Set when Program's statics initialise, just before Main runs. It is local time, not UTC.
    /// </summary>
    public static DateTime StartTime { get; } = DateTime.Now;

    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack runs first because during install or update hooks it can finish and exit the
        // process before any app setup.
        VelopackApp.Build().Run();

        // setup data directory
        string dataDir
            = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Assembly.GetEntryAssembly()!.GetName().Name!);
        if (!Directory.Exists(dataDir))
            Directory.CreateDirectory(dataDir);

        // setup credentials
        Transfer.LoadSessionFiles(dataDir);
        // By here SessionDir and any stored token cache have been set from the data folder.
        Accounts.HandleArgs(args);

        // Start the app
        // Note that we have to run the builder in another thread because Avalonia is stupid and
        // takes the first chance to hijack the projects main method. Therefore, the Main method wouldn't run
        // at the supposed point from the programmer's intuition.
        ManualResetEvent sync = new(false);
        // We must resume the Main method when all loading is completely done (subscribed before the app can finish).
        App.LoadFinished += (_, _) => sync.Set();
        Thread uiThread = new(() => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args));
        uiThread.TrySetApartmentState(ApartmentState.STA); // as [STAThread] asks, for the UI thread (clipboard, drag and drop on Windows)
        uiThread.Start();

        // Blocks until App raises LoadFinished. The UI thread is a foreground thread, so the
        // process lives on after Main returns.
        sync.WaitOne();
    }

    /// <summary>
    ///     Avalonia configuration, don't remove; also used by visual designer.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
           .UsePlatformDetect()
           .WithInterFont()
           .LogToTrace();
}
