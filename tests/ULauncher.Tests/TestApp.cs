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
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "ulauncher-tests-" + Environment.ProcessId);

    [ModuleInitializer]
    internal static void UseTemporaryHome()
    {
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
    }

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
