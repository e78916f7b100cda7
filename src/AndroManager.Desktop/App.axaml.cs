using Avalonia;
using Avalonia.Markup.Xaml;

namespace ULauncher;

/// <summary>
/// Main application class for the launcher.
/// </summary>
public partial class App : Application
{
    /// <summary>AVALONIA INITIALIZATION: Sets up the XAML application style.</summary>
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }
}
