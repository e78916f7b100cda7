using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using ULauncher.Models;
using ULauncher.Services;
using ULauncher.ViewModels;
using ULauncher.Views;

namespace ULauncher;

public partial class App : Application
{
    public override void Initialize()
    {
        if (new IconThemeService().TryApplyDefaultTheme(new GamesRepository().GetAll()))
        {
        }

        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        var gamesRepository = new GamesRepository();
        var windowHost = new AppWindowHost();
        var localAuthApi = new LocalAuthApi(
            new AppSettingsService(),
            new GamesLibraryService(gamesRepository),
            new JwtTokenService(),
            windowHost);

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var mainWindow = new MainWindow
            {
                DataContext = new MainViewModel(gamesRepository, localAuthApi),
            };

            windowHost.Register(mainWindow);
            desktop.MainWindow = mainWindow;
        }

        base.OnFrameworkInitializationCompleted();
    }

    internal ControlTheme CreateComboBoxItemPillTheme()
    {
        this.TryFindResource("ComboBoxItemPillHeight", out var pillHeight);
        this.TryFindResource("ComboBoxItemPillWidth", out var pillWidth);

        return new ControlTheme(typeof(Rectangle))
        {
            Setters =
            {
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left),
                new Setter(Layoutable.HeightProperty, pillHeight),
                new Setter(Layoutable.WidthProperty, pillWidth),
                new Setter(Shape.FillProperty, new DynamicResourceExtension("ComboBoxItemPillFillBrush")),
                new Setter(Rectangle.RadiusXProperty, new DynamicResourceExtension("ComboBoxItemPillCornerRadius")),
                new Setter(Rectangle.RadiusYProperty, new DynamicResourceExtension("ComboBoxItemPillCornerRadius")),
            },
        };
    }

    private static void ApplyBundledThemeResources(GameConfiguration[]? games = null)
    {
        var resources = Current?.Resources;
        if (resources is null)
        {
            return;
        }

        if (games is null)
        {
            var gamesRepository = new GamesRepository();
            games = gamesRepository.GetAll();
        }

        var iconThemeService = new IconThemeService();
        iconThemeService.TryApplyDefaultTheme(games);
    }
}
