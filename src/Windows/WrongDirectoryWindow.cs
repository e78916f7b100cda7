using Avalonia.Controls;
using Avalonia.Layout;

namespace FluentAvalonia.UI.Controls;

/// <summary>
///     Shown instead of the launcher when it was started from the user's home folder.
/// </summary>
public class WrongDirectoryWindow : Window
{
    public WrongDirectoryWindow()
    {
        Title = "USuite";
        Width = 460;
        Height = 160;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Content = new TextBlock
        {
            Text = "USuite can't run from your home folder. Please start it from its own folder.",
            TextWrapping = Avalonia.Media.TextWrapping.Wrap,
            Margin = new Avalonia.Thickness(24),
            VerticalAlignment = VerticalAlignment.Center,
        };
    }
}
