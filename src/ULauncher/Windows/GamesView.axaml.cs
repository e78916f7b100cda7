/*
 * Avalonia user control whose layout comes entirely from its XAML markup.
 */
using Avalonia.Controls;

namespace ULauncher.Views
{
    public partial class GamesView : UserControl
    {
        public GamesView()
        {
            // Builds the controls from markup; needed before they exist.
            InitializeComponent();
        }
    }
}
