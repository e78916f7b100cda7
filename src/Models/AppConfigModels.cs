/*
 * Declares a settable rescan command on the settings view model, null until assigned, which the
 * settings page runs from its scan click handler.
 */
using System.Text.Json;
using Avalonia.Media;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using ULauncher.Services;

namespace ULauncher.ViewModels.Pages;

public sealed partial class ShortcutPathViewModel : ViewModelBase
{
}

public sealed partial class SettingsPageViewModel : ViewModelBase
{
    public System.Windows.Input.ICommand? RescanInstallationsCommand { get; set; }
}
