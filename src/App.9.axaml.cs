using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FluentAvalonia.Styling;
using FluentAvalonia.UI.Controls;
using ULauncher.ViewModels;
using ULauncher.Views;
using ULauncher.Utilities;
using ULauncher.Models;
using System.Linq;

namespace ULauncher;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        var vm = new MainViewModel();

        // Toggle button theme that automatically colors the chevron icon
        Styles.Add(new ControlTheme(typeof(ToggleButton))
        {
            Setters = {
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForeground")),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFFu)),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("TextControlButtonBorderBrush")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate((parent, scope) =>
                    new Border
                    {
                        Name = "ButtonLayoutGrid",
                        [!Border.MarginProperty] = new DynamicResourceExtension("TextBoxInnerButtonMargin"),
                        [!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
                        [!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty),
                        [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
                        [!Border.CornerRadiusProperty] = new TemplateBinding(TemplatedControl.CornerRadiusProperty),
                        Child = new FontIcon
                        {
                            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                            FontSize = (double)parent.FindResource("TextBoxIconFontSize")!,
                            FontFamily = (FontFamily)parent.FindResource("SymbolThemeFontFamily")!,
                            Glyph = "\uE18B",
                            Name = "Glyph"
                        }.RegisterInNameScope(scope)
                    }.RegisterInNameScope(scope))),
            },

            Children = {
        new Style(x => x.Nesting().Class(":pointerover").Template().OfType<Border>().Name("ButtonLayoutGrid"))
        {
            Setters = {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("TextControlButtonBackgroundPointerOver")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("TextBoxDeleteButtonBorderBrush"))
            }
        },
        new Style(x => x.Nesting().Class(":pointerover").Template().OfType<FluentAvalonia.UI.Controls.FontIcon>().Name("Glyph"))
        {
            Setters = {
                new Setter(FluentAvalonia.UI.Controls.FontIcon.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForegroundPointerOver"))
            }
        },
        new Style(x => x.Nesting().Class(":pressed").Template().OfType<Border>().Name("ButtonLayoutGrid"))
        {
            Setters = {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("TextControlButtonBackgroundPressed")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("TextControlButtonBorderBrushPressed"))
            }
        },
        new Style(x => x.Nesting().Class(":pressed").Template().OfType<FluentAvalonia.UI.Controls.FontIcon>().Name("Glyph"))
        {
            Setters = {
                new Setter(FluentAvalonia.UI.Controls.FontIcon.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForegroundPressed"))
            }
        },
                // Style for the checked state to keep the same color when selecting
        new Style(x => x.Nesting().Class(":checked").Template().OfType<FluentAvalonia.UI.Controls.FontIcon>().Name("Glyph"))
        {
            Setters = {
                new Setter(FluentAvalonia.UI.Controls.FontIcon.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForegroundPressed"))
            }
        },

        // Pointer-over color for the checked state while pressed
        new Style(x => x.Nesting().Class(":checked").Class(":pressed").Template().OfType<FluentAvalonia.UI.Controls.FontIcon>().Name("Glyph"))
        {
            Setters = {
                new Setter(FluentAvalonia.UI.Controls.FontIcon.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForegroundPointerOver"))
            }
        },

                new Style(x => x.Nesting().Class(":disabled").Template().OfType<Border>().Name("ButtonLayoutGrid"))
                {
                    Setters = {
                        new Setter(Border.OpacityProperty, 0d)
                    }
                }
            }
        });


        Settings settings = SettingsManager.GetSettings();
        ThemeController themeController = new(settings);

        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            Window window = new MainWindow();

            window.Opened += async (s, args) =>
            {
                // If client is logged in and upload settings is allowed, backup settings to cloud
                if (settings.CloudSettingsSync && vm.SessionManager != null && vm.DatabaseManager != null && vm.SessionManager.Session != null)
                {
                    // Get current timestamp
                    var now = DateTimeOffset.UtcNow;

                    // Set lastTimeSettingsBackupUpload to current timestamp and write to file
                    IEnableLogger.Log($"Uploading settings to cloud: {DateTimeOffset.UtcNow}");
                    settings.LastDateTimeSettingsCloudSync = now;
                    SettingsManager.WriteSettings(settings);

                    var result = await vm.DatabaseManager.UploadOrUpdateSettings();

                    switch (result)
                    {
                        case true: IEnableLogger.Log("Uploaded settings successfully"); break;
                        case false: IEnableLogger.Log("Failed to upload settings"); break;
                        default: IEnableLogger.Log("Failed to upload settings, encountered unexpected error"); break;
                    }
                }

            };

            

            desktop.MainWindow = window;
        }

        base.OnFrameworkInitializationCompleted();
    }
}
