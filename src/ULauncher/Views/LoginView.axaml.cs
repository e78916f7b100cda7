/*
 * Code-behind for the sign-in view, loading its markup only.
 */
using Avalonia.Controls;

namespace ULauncher.Views;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        InitializeComponent();
    }
}
