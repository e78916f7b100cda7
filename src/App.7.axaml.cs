using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using FluentAvalonia.UI.Controls;
using System;
using System.Linq;
using System.Threading.Tasks;
using ULauncher.Core.Services;
using ULauncher.ViewModels;
using ULauncher.Views;

namespace ULauncher;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            DisableAvaloniaDataAnnotationValidation();
            desktop.MainWindow = new UpdateWindow();

            _ = Task.Run(async () =>
            {
                try
                {
                    var cacheDir = ImageCacheService.GetCustomCacheDir();
                    var hasCache = System.IO.Directory.Exists(cacheDir) &&
                        System.IO.Directory.GetFiles(cacheDir, "*.png").Length > 0;
                    if (!hasCache)
                    {
                        var global = SupabaseService.Instance;
                        var games = await global.GetGameLibraryAsync();
                        var total = games.Count;
                        foreach (var (g, i) in games.Select((g, i) => (g, i)))
                        {
                            var dirPath = cacheDir;
                            var filePath = System.IO.Path.Combine(dirPath, g.GameId + ".png");
                            if (!System.IO.File.Exists(filePath))
                            {
                                _ = Utils.ImageDownloader.DownloadAndCacheAsync("GameIcons", g.GameId + ".png");
                            }
                            UpdateWindow.UpdateImageCacheLabel($"Updating Image Cache ({i + 1}/{total})");
                        }
                    }
                    UpdateWindow.UpdateImageCacheLabel("Image Cache Ready");
                }
                catch { }
            });

            desktop.MainWindow.IsVisible = false;
        }

        base.OnFrameworkInitializationCompleted();
    }

    private void DisableAvaloniaDataAnnotationValidation()
    {
        // Get an array of plugins to remove
        var dataValidationPluginsToRemove =
            BindingPlugins.DataValidators.OfType<DataAnnotationsValidationPlugin>().ToArray();

        // remove each entry found
        foreach (var plugin in dataValidationPluginsToRemove)
        {
            BindingPlugins.DataValidators.Remove(plugin);
        }
    }

    internal static IControlTemplate CreateScrollBarLineButtonTemplate()
    {
        return new FuncControlTemplate((parent, scope) =>
        {
            var root = new Border { Name = "Root" };
            scope.Register("Root", root);
            root.Bind(Border.BackgroundProperty, new DynamicResourceExtension("ScrollBarButtonBackground"));
            root.Bind(Border.BorderBrushProperty, new DynamicResourceExtension("ScrollBarButtonBorderBrush"));
            root.Bind(Border.CornerRadiusProperty, new DynamicResourceExtension("ScrollBarCornerRadius"));
            root.SetValue(Decorator.PaddingProperty, new Thickness(-1), BindingPriority.Template);

            var arrowGlyph = new FontIcon();
            root.Child = arrowGlyph;
            if (Current?.TryFindResource("SymbolThemeFontFamily", out var fontFamily) == true)
                arrowGlyph.SetValue(FontIcon.FontFamilyProperty, fontFamily, BindingPriority.Template);
            arrowGlyph.Name = "ArrowGlyph";
            scope.Register("ArrowGlyph", arrowGlyph);
            arrowGlyph.Bind(FontIcon.FontSizeProperty, new DynamicResourceExtension("ScrollBarButtonArrowIconFontSize"));
            arrowGlyph.Bind(FAIconElement.ForegroundProperty, new DynamicResourceExtension("ScrollBarLineButtonForeground"));
            arrowGlyph.Bind(FontIcon.GlyphProperty, new TemplateBinding(ContentControl.ContentProperty));
            arrowGlyph.SetValue(Visual.RenderTransformProperty, TransformOperations.Parse("none"), BindingPriority.Template);
            arrowGlyph.SetValue(Visual.RenderTransformOriginProperty, new RelativePoint(0.5, 0.5, RelativeUnit.Relative), BindingPriority.Template);
            arrowGlyph.SetValue(Animatable.TransitionsProperty, new Transitions
            {
                new TransformOperationsTransition
                {
                    Duration = TimeSpan.FromMilliseconds(16),
                    Property = Visual.RenderTransformProperty
                }
            }, BindingPriority.Template);

            return root;
        });
    }

    internal static ControlTheme CreateScrollBarTheme()
    {
        var theme = new ControlTheme(typeof(ScrollBar));

        var verticalStyle = new Style(x => x.Nesting().Class(":vertical"));
        verticalStyle.Setters.Add(new Setter(TemplatedControl.TemplateProperty, CreateVerticalScrollBarTemplate()));
        var verticalThumbStyle = new Style(x => x.Nesting().Template().OfType<Thumb>());
        verticalThumbStyle.Setters.Add(new Setter(Visual.RenderTransformProperty, new DynamicResourceExtension("VerticalSmallScrollThumbScaleTransform")));
        verticalStyle.Children.Add(verticalThumbStyle);
        theme.Children.Add(verticalStyle);

        var horizontalStyle = new Style(x => x.Nesting().Class(":horizontal"));
        horizontalStyle.Setters.Add(new Setter(TemplatedControl.TemplateProperty, CreateHorizontalScrollBarTemplate()));
        var horizontalThumbStyle = new Style(x => x.Nesting().Template().OfType<Thumb>());
        horizontalThumbStyle.Setters.Add(new Setter(Visual.RenderTransformProperty, new DynamicResourceExtension("HorizontalSmallScrollThumbScaleTransform")));
        horizontalStyle.Children.Add(horizontalThumbStyle);
        theme.Children.Add(horizontalStyle);

        var disabledStyle = new Style(x => x.Nesting().Class(":disabled").Template().OfType<Grid>().Name("Root"));
        disabledStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.5));
        theme.Children.Add(disabledStyle);

        return theme;
    }
}
