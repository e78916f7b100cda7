using Avalonia.Controls;
using Avalonia.Threading;
using ULauncher.Core;
using ULauncher.Core.Models;
using ULauncher.Core.Services;

namespace ULauncher.Views;

public partial class UpdateWindow : Window
{
    private static TextBlock? _imageCacheLabel;

    public static void UpdateImageCacheLabel(string text)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (_imageCacheLabel != null)
                _imageCacheLabel.Text = text;
        });
    }
}
