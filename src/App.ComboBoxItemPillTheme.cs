/*
 * Builds a control theme that styles a rectangle as a left-aligned rounded pill, taking its size,
 * fill and corner radius from application resources.
 */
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
    internal ControlTheme CreateComboBoxItemPillTheme()
    {
        // Height and width are read once, when the theme is built, so later changes to those
        // resources do not resize it. Fill and both radii are dynamic and follow resource changes.
        // A missing size key leaves its value null.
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
}
