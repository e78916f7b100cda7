using Avalonia.Controls.Primitives;
using Avalonia.Styling;

namespace ULauncher.Styles;

public partial class InvisibleScrollBar : ControlTheme
{
    public InvisibleScrollBar()
    {
        InitializeComponent();
    }
}
