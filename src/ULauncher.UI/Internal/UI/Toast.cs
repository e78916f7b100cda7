using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;

namespace ULauncher.Internal.UI;

/// <summary>
/// Shows a short notification in the launcher's main window.
/// </summary>
public static class Toast
{
    private static readonly ConditionalWeakTable<TopLevel, WindowNotificationManager> Managers = new();

    public static void Show(string text, ToastOptions? options = null)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var manager = Managers.GetValue(App.MainWindow, window => new WindowNotificationManager(window));
            manager.ApplyTemplate(); // a new manager shows nothing until its template is applied
            manager.Show(new Notification(null, text));
        });
    }
}
