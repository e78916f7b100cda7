using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

namespace ULauncher.Styles;

public partial class InvisibleScrollBar : ControlTheme
{
    public InvisibleScrollBar()
    {
        // Without this call the theme stays empty, because its definition lives only in the XAML.
        InitializeComponent();
    }

    // Avalonia generates InitializeComponent for controls only; a ControlTheme loads its XAML itself.
    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);
}
