/*
 * Lets any thread set the text of a window's image-cache label.
 */
using Avalonia.Controls;
using Avalonia.Threading;

namespace ULauncher.Views;

public partial class UpdateWindow : Window
{
    private static TextBlock? _imageCacheLabel;

    public static void UpdateImageCacheLabel(string text)
    {
        // Posting defers both the null check and the assignment to the UI thread.
        Dispatcher.UIThread.Post(() =>
        {
            if (_imageCacheLabel != null)
                _imageCacheLabel.Text = text;
        });
    }
}
