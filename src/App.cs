using Avalonia;
using Avalonia.Markup.Xaml;

namespace ULauncher;

/// <summary>
/// Main application class for the launcher.
/// </summary>
public partial class App : Application
{
}
