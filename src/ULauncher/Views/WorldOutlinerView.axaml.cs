/*
 * Avalonia user control whose constructor only loads its paired XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ULauncher.Views;

public partial class WorldOutlinerView : UserControl
{
    public WorldOutlinerView()
    {
        InitializeComponent();
    }
}
