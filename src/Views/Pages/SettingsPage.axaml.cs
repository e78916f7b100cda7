/*
 * Hosts the settings page and forwards its registry-scan click to the view model's rescan command,
 * passing no parameter.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Windowing;
using Microsoft.Win32;
using ULauncher.Views;
using ULauncher.Models;
using ULauncher.Services;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ULauncher.ViewModels.Pages;

namespace ULauncher.Views.Pages;

public partial class SettingsPage : UserControl
{
    public SettingsPage()
    {
        InitializeComponent();
    }

    private void OnScanRegistryClicked(object? sender, RoutedEventArgs e)
    {
        // Does nothing when the page has no settings view model yet or the command is unassigned,
        // so an early click is ignored.
        if (DataContext is not ViewModels.Pages.SettingsPageViewModel viewModel
            || viewModel.RescanInstallationsCommand is null)
        {
            return;
        }

        viewModel.RescanInstallationsCommand.Execute(null);
    }
}
