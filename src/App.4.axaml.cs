using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ULauncher.ViewModels;
using ULauncher.Windows;
using Velopack;

#pragma warning disable CS4014

namespace ULauncher;

public partial class App : Application
{
    public App()
    {
        LoadFinished += OnLoadFinish;
    }

    public static Window MainWindow => ((IClassicDesktopStyleApplicationLifetime)Current!.ApplicationLifetime!).MainWindow!;

    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        switch (ApplicationLifetime)
        {
            case IClassicDesktopStyleApplicationLifetime desktop:
                desktop.MainWindow = new MainWindow();
                break;
        }

        base.OnFrameworkInitializationCompleted();
    }
}
