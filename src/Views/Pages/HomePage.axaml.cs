/*
 * Builds the home page view and records itself in a static property, so other code can reach the
 * page without holding a reference to it. Each construction overwrites that property, so after two
 * pages are made it points at the second. Nothing here resets it when a page is unloaded.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using Microsoft.Win32;
using ULauncher.Models;
using ULauncher.Services;
using ULauncher.ViewModels.Pages;
using ULauncher.Controls;
using ULauncher.ViewModels;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Avalonia.Fluent;
using FluentIcons.Common;
using ULauncher.Models;
using ULauncher.Services;
using ULauncher.Controls;
using ULauncher.ViewModels.Pages;

namespace ULauncher.Views.Pages;

public partial class HomePage : UserControl
{
    /// <summary>The home page last made, told when an update is found.</summary>
    public static HomePage? Instance { get; private set; }

    public HomePage()
    {
        InitializeComponent();
        // Set after InitializeComponent, so code reading Instance gets a page whose markup
        // controls already exist.
        Instance = this;
    }

    // The home page holds no update button: nothing to change.
    public void UpdateButtonState()
    {
    }
}
