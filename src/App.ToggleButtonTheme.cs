/*
 * Registers a control theme for toggle buttons as an app resource keyed by the ToggleButton type,
 * replacing their look with a chevron glyph inside a border. The base setters take the foreground
 * and border brushes from dynamic resources, with a transparent background and a zero border
 * thickness. The template builds a Border named ButtonLayoutGrid around a centered font icon named
 * Glyph, and registers both in the template name scope so the nested styles can select them by
 * name. Nested styles then change brushes for the pointer-over, pressed, checked and
 * checked-while-pressed states, and set the border's opacity to zero when the button is disabled.
 */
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

public partial class App : Application
{
    /// <summary>
    /// Because the key is the ToggleButton type, Avalonia applies this theme to every ToggleButton
    /// in scope that does not set its own Theme. The border's margin and the brushes resolve
    /// dynamically, so they follow theme changes after the template is applied. The icon's font
    /// size and font family are instead read once with FindResource on the templated parent each
    /// time the template is built. Those resources must therefore be reachable from the button, and
    /// a missing font size would make the cast to double fail.
    /// </summary>
    private void AddToggleButtonTheme()
    {
        // Toggle button theme that automatically colors the chevron icon
        Resources.Add(typeof(ToggleButton), new ControlTheme(typeof(ToggleButton))
        {
            Setters = {
                new Setter(TemplatedControl.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForeground")),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(Colors.Transparent)),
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
            // The selector nests on the ToggleButton's own :pointerover pseudo-class and reaches
            // into its template for the named border. Later styles at equal priority win, so while
            // the button is both hovered and pressed, the pressed brushes declared below replace
            // these. Likewise, the checked-and-pressed style near the end overrides the plain
            // checked glyph color.
            Setters = {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("TextControlButtonBackgroundPointerOver")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("TextBoxDeleteButtonBorderBrush"))
            }
        },
        new Style(x => x.Nesting().Class(":pointerover").Template().OfType<FluentAvalonia.UI.Controls.FAFontIcon>().Name("Glyph"))
        {
            Setters = {
                new Setter(FluentAvalonia.UI.Controls.FAFontIcon.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForegroundPointerOver"))
            }
        },
        new Style(x => x.Nesting().Class(":pressed").Template().OfType<Border>().Name("ButtonLayoutGrid"))
        {
            Setters = {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("TextControlButtonBackgroundPressed")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("TextControlButtonBorderBrushPressed"))
            }
        },
        new Style(x => x.Nesting().Class(":pressed").Template().OfType<FluentAvalonia.UI.Controls.FAFontIcon>().Name("Glyph"))
        {
            Setters = {
                new Setter(FluentAvalonia.UI.Controls.FAFontIcon.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForegroundPressed"))
            }
        },
                // Style for the checked state to keep the same color when selecting
        new Style(x => x.Nesting().Class(":checked").Template().OfType<FluentAvalonia.UI.Controls.FAFontIcon>().Name("Glyph"))
        {
            Setters = {
                new Setter(FluentAvalonia.UI.Controls.FAFontIcon.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForegroundPressed"))
            }
        },

        // Pointer-over color for the checked state while pressed
        new Style(x => x.Nesting().Class(":checked").Class(":pressed").Template().OfType<FluentAvalonia.UI.Controls.FAFontIcon>().Name("Glyph"))
        {
            Setters = {
                new Setter(FluentAvalonia.UI.Controls.FAFontIcon.ForegroundProperty, new DynamicResourceExtension("TextControlButtonForegroundPointerOver"))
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
    }
}
