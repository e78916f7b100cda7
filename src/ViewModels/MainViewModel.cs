/*
 * Exposes the menu item arrays and the global search view model as get-only properties for the
 * window to bind to.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Avalonia.Fluent;
using Velopack;
using Velopack.Sources;
using System.Text.Json;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Velopack;
using Velopack.Sources;
using ULauncher.Models;
using ULauncher.Services;
using ULauncher.ViewModels.Pages;
using FluentIcons.Common;

namespace ULauncher.ViewModels;

public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Plain arrays raise no change notifications, so adding or replacing entries later would not
    /// update the view.
    /// </summary>
    public MenuItemViewModel[] MenuItems { get; }
    public MenuItemViewModel[] MenuFooterItems { get; }
    public GlobalSearchViewModel GlobalSearchViewModel { get; }
}
