/*
 * Turns mouse-wheel motion into scrolling and toggles the window between maximized and normal. The
 * window-level handler, attached by the constructor as a tunnelling handler, sends wheel input
 * from outside the left navigation viewer to that viewer. Both wheel handlers move 54.72 units per
 * notch and ignore deltas under 0.01.
 */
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
    private void OnHorizontalScrollWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        if (sender is not ScrollViewer scrollViewer || scrollViewer.HorizontalScrollBarVisibility == Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled)
        {
            return;
        }

        var scrollDelta = e.Delta.Y;
        if (Math.Abs(scrollDelta) < 0.01)
        {
            return;
        }

        // A delta of 1 (wheel up) moves the view 24 × 2.28 = 54.72 left; -1 moves it 54.72 right.
        var wheelDelta = scrollDelta * 24 * 2.28d;
        scrollViewer.Offset = new Vector(scrollViewer.Offset.X - wheelDelta, scrollViewer.Offset.Y);
        e.Handled = true;
    }

    private void OnToggleMaximizeRestore(object? sender, RoutedEventArgs e)
    {
        WindowState = WindowState == WindowState.Maximized
            ? WindowState.Normal
            : WindowState.Maximized;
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

        // Events starting inside the navigation viewer are left to it, so it does not scroll
        // twice.
        if (e.Source is Visual sourceVisual
            && sourceVisual.GetVisualAncestors().Contains(leftNavScrollViewer))
        {
            return;
        }

        const double wheelDeltaPerNotch = 24d * 2.28d;
        // Clamped at the top: offset 30 with delta 1 gives 30 − 54.72, which becomes 0.
        var nextOffsetY = Math.Max(0d, leftNavScrollViewer.Offset.Y - (e.Delta.Y * wheelDeltaPerNotch));
        leftNavScrollViewer.Offset = new Vector(leftNavScrollViewer.Offset.X, nextOffsetY);
        e.Handled = true;
    }
}
