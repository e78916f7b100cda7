/*
 * Creates the library page view by loading its markup in the constructor. It defines no handlers
 * or state of its own, so its behaviour comes from the loaded layout and the bound data context.
 */
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using AsyncImageLoader;
using DraftLogo = ULauncher.Models.Logo;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using ULauncher.Models;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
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
using ULauncher.Controls;
using ULauncher.Models;
using ULauncher.Services;
using ULauncher.ViewModels.Pages;

namespace ULauncher.Views.Pages;

public partial class LibraryPage : UserControl
{
    public LibraryPage()
    {
        // Until this runs, the page has none of the controls declared in its markup.
        InitializeComponent();
    }
}
