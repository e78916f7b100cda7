/*
 * Sets up the main window. It blocks closing while a required update is downloading and routes
 * wheel input through the window. The title bar grid drags the window on a single left press and
 * toggles maximize on a double one.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia;
using ULauncher.ViewModels;
namespace ULauncher.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        Closing += OnWindowClosing;
        // Tunnel with handledEventsToo lets the window see every wheel event before its children,
        // even ones already handled.
        AddHandler(PointerWheelChangedEvent, OnWindowPointerWheelChanged, RoutingStrategies.Tunnel, handledEventsToo: true);
    }

    private void OnWindowClosing(object? sender, WindowClosingEventArgs e)
    {
        var vm = DataContext as MainWindowViewModel;
        // Closing goes ahead when the data context is not this view model or no required download
        // is running.
        if (vm?.IsUpdateRequired == true && vm.IsDownloadingUpdate)
        {
            e.Cancel = true;
        }
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        var titleBar = this.FindControl<Grid>("TitleBar");
        if (titleBar != null)
        {
            titleBar.PointerPressed += OnTitleBarPointerPressed;
        }
    }

    private void OnTitleBarPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            // Any other click count, including a triple click, starts a drag.
            if (e.ClickCount == 2)
            {
                WindowState = WindowState == WindowState.Maximized
                    ? WindowState.Normal
                    : WindowState.Maximized;
            }
            else
            {
                BeginMoveDrag(e);
            }
        }
    }
}
