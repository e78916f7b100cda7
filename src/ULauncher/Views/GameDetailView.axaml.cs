/*
 * Code-behind that only loads the view's markup.
 */
using Avalonia.Controls;

namespace ULauncher.Views;

public partial class GameDetailView : UserControl
{
    public GameDetailView()
    {
        InitializeComponent();
    }
}
