using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using ULauncher;

[assembly: AvaloniaTestApplication(typeof(ULauncher.Tests.TestApp))]

namespace ULauncher.Tests;

/// <summary>
///     The launcher's own App, started headless; its data folders point into a temporary home.
/// </summary>
public static class TestApp
{
    /// <summary>
    /// The process id in the name keeps two test runs on one machine from sharing a home.
    /// </summary>
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "ulauncher-tests-" + Environment.ProcessId);

    /// <summary>
    /// A module initializer runs before any other code in this assembly, so the environment is set
    /// before the App is built and reads its folders.
    /// </summary>
    [ModuleInitializer]
    internal static void UseTemporaryHome()
    {
        Directory.CreateDirectory(Home);
        // Environment.GetFolderPath gives "" for a folder that does not exist: the data would land in the working folder.
        Directory.CreateDirectory(Path.Combine(Home, ".config"));
        Directory.CreateDirectory(Path.Combine(Home, ".local", "share"));
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
        Environment.SetEnvironmentVariable("TMPDIR", Home); // where .NET named pipes (ULauncher_Pipe) are made on Linux
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
