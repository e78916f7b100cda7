/*
 * Checks that ExtensionManager.ShowToast puts a visible notification card with its message into
 * the main window. The test uses reflection to set the application's lifetime to a desktop
 * lifetime whose main window is the test window. The finally block then puts the previous lifetime
 * back so later tests see the application unchanged.
 */
using System.Reflection;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ULauncher.Utilities;
using ULauncher.ViewModels;
using ULauncher.Views;

namespace ULauncher.Tests;

[Collection("Process state")]
public class ToastTests
{
    [AvaloniaFact]
    public void An_extensions_toast_shows_a_notification_in_the_main_window()
    {
        var window = new MainWindow { DataContext = new MainWindowViewModel() };
        // The headless test app has no desktop lifetime and refuses one once set up: give it one, as the program's start does.
        var field = typeof(Application).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(IApplicationLifetime));
        var lifetime = field.GetValue(Application.Current);
        field.SetValue(Application.Current, new ClassicDesktopStyleApplicationLifetime { MainWindow = window });
        try
        {
            window.Show();
            ExtensionManager.ShowToast("Extension loaded");
            // Runs the queued UI work so the toast is in the visual tree before it is searched.
            Dispatcher.UIThread.RunJobs();

            var card = window.GetVisualDescendants().OfType<NotificationCard>().Single();
            Assert.Equal("Extension loaded", ((Notification)card.Content!).Message);
            Assert.True(card.IsEffectivelyVisible);
        }
        finally
        {
            field.SetValue(Application.Current, lifetime);
        }
    }
}
