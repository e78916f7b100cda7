using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using ULauncher.ViewModels.Pages;
using ULauncher.Views.Pages;
using ULauncher.ViewModels;

namespace ULauncher.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        AddHandler(PointerWheelChangedEvent, OnWindowPointerWheelChanged, RoutingStrategies.Tunnel, handledEventsToo: true);
        KeyDown += OnWindowKeyDown;
    }

    private void OnHorizontalScrollWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        if (sender is not ScrollViewer scrollViewer || !scrollViewer.IsHorizontalScrollEnabled)
        {
            return;
        }

        var scrollDelta = e.Delta.Y;
        if (Math.Abs(scrollDelta) < 0.01)
        {
            return;
        }

        var wheelDelta = scrollDelta * 24 * 2.28d;
        scrollViewer.Offset = new Vector(scrollViewer.Offset.X + wheelDelta, scrollViewer.Offset.Y);
        e.Handled = true;
    }

    private void OnToggleMaximizeRestore(object? sender, RoutedEventArgs e)
    {
        WindowState = WindowState == WindowState.Maximized
            ? WindowState.Normal
            : WindowState.Maximized;
    }

    private void OnCloseGlobalSearch(object? sender, RoutedEventArgs e)
    {
        GlobalSearchHost.IsOpen = false;
    }

    private void OnRefreshNewsAndUpdates(object? sender, RoutedEventArgs e)
    {
        if (!GlobalSearchHost.IsOpen)
        {
            return;
        }

        _ = Dispatcher.UIThread.InvokeAsync(
            () => GlobalSearchControl.DataContext is GlobalSearchViewModel viewModel
                ? viewModel.RefreshNewsAndUpdatesAsync()
                : Task.CompletedTask,
            DispatcherPriority.Background);
    }

    private void OnWindowKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyModifiers != KeyModifiers.None)
        {
            return;
        }

        if (e.Key != Key.Escape)
        {
            return;
        }

        GlobalSearchHost.IsOpen = false;
        e.Handled = true;
    }

    private void OnGlobalSearchOpenChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property != OverlayHost.IsOpenProperty)
        {
            return;
        }

        if (e.NewValue is true)
        {
            _ = Dispatcher.UIThread.InvokeAsync(() => GlobalSearchControl.FocusSearchInput(), DispatcherPriority.Background);
        }
    }

    private void OnWindowPointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        if (sender is not MainWindow window)
        {
            return;
        }

        if (Math.Abs(e.Delta.Y) < 0.01)
        {
            return;
        }

        var leftNavScrollViewer = window.FindControl<ScrollViewer>("LeftNavScrollViewer");
        if (leftNavScrollViewer is null)
        {
            return;
        }

        if (e.Source is Visual sourceVisual
            && leftNavScrollViewer.GetVisualAncestors().Contains(sourceVisual))
        {
            return;
        }

        const double wheelDeltaPerNotch = 24d * 2.28d;
        var nextOffsetY = Math.Max(0d, leftNavScrollViewer.Offset.Y - (e.Delta.Y * wheelDeltaPerNotch));
        leftNavScrollViewer.Offset = new Vector(leftNavScrollViewer.Offset.X, nextOffsetY);
        e.Handled = true;
    }
}
