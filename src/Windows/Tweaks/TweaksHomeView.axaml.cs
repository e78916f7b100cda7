/*
 * Code-behind for the tweaks home view, which only loads its markup.
 */
using Avalonia.Controls;

namespace ULauncher.Views;

public partial class TweaksHomeView : UserControl
{
    public TweaksHomeView() => InitializeComponent();
}
