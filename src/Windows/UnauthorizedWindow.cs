using Avalonia.Controls;
using Avalonia.Layout;

namespace FluentAvalonia.UI.Controls;

/// <summary>
///     Shown instead of the launcher when it was not started with administrator rights.
/// </summary>
public class UnauthorizedWindow : Window
{
    public UnauthorizedWindow()
    {
        Title = "USuite";
        Width = 460;
        Height = 160;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Content = new TextBlock
        {
            Text = "USuite needs administrator rights. Please restart it as administrator.",
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Margin = new Avalonia.Thickness(24),
            VerticalAlignment = VerticalAlignment.Center,
        };
    }
}
