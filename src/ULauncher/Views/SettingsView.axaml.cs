/*
 * Avalonia user control whose constructor only loads its paired markup.
 */
using Avalonia.Controls;
using ULauncher.Models;
using ULauncher.Services;
using ULauncher.ViewModels;

namespace ULauncher.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
