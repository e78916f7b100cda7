/*
 * Bundles an icon, a display name and an open callback into a read-only view model that a bound
 * control can use.
 */
using System;
using FluentAvalonia.UI.Windowing;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using System;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using ULauncher.Models;
using ULauncher.Services;

namespace ULauncher.ViewModels.Pages;

public sealed partial class DesktopShortcutViewModel : ViewModelBase
{
    public DesktopShortcutViewModel(
        IconAsset logo,
        string name,
        Action onOpenGame)
    {
        Logo = logo;
        Name = name;
        // The command has no can-execute check, so it is always enabled and just runs the
        // callback.
        OpenGameCommand = new RelayCommand(onOpenGame);
    }

    public IconAsset Logo { get; }

    public string Name { get; }

    public IRelayCommand OpenGameCommand { get; }
}
