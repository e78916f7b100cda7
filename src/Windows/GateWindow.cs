using System;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace ULauncher.Windows;

/// <summary>
///     A window shown instead of the launcher when a start-up gate fails; it only says why.
/// </summary>
public abstract class GateWindow : Window
{
    /// <summary>
    /// Without this, subclasses would not match the Window theme, because Avalonia picks the theme
    /// by style key.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(Window);

    protected GateWindow(string message)
    {
        Title = "USuite";
        // This binding follows theme changes, unlike a one-time lookup.
        this[!BackgroundProperty] = new DynamicResourceExtension("SolidBackgroundFillColorBaseBrush");
        Width = 460;
        Height = 160;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Content = new TextBlock
        {
            Text = message,
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Margin = new Avalonia.Thickness(24),
            VerticalAlignment = VerticalAlignment.Center,
        };
    }
}
