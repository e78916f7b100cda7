// A small stand-in for the AsyncImageLoader.Avalonia package, which the package registry here
// does not serve. Written from the app's own callers: only the attached property
// ImageLoader.Source (plus a read-only IsLoading flag) is provided.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Threading;

namespace AsyncImageLoader;

public static class ImageLoader
{
    private static readonly HttpClient Http = new();

    // A static class cannot be a generic type argument, so the owner is passed as a Type.
    public static readonly AttachedProperty<string?> SourceProperty =
        AvaloniaProperty.RegisterAttached<Image, string?>("Source", typeof(ImageLoader));

    public static readonly AttachedProperty<bool> IsLoadingProperty =
        AvaloniaProperty.RegisterAttached<Image, bool>("IsLoading", typeof(ImageLoader));

    static ImageLoader() => SourceProperty.Changed.AddClassHandler<Image>(OnSourceChanged);

    public static string? GetSource(Image image) => image.GetValue(SourceProperty);

    public static void SetSource(Image image, string? value) => image.SetValue(SourceProperty, value);

    public static bool GetIsLoading(Image image) => image.GetValue(IsLoadingProperty);

    private static void OnSourceChanged(Image image, AvaloniaPropertyChangedEventArgs e)
    {
        var url = e.NewValue as string;
        image.Source = null;
        image.SetValue(IsLoadingProperty, !string.IsNullOrWhiteSpace(url));
        if (string.IsNullOrWhiteSpace(url))
            return;

        // This stub downloads again on every change of Source, whereas the package's default
        // loader keeps loaded bitmaps in a memory cache.
        _ = Task.Run(async () =>
        {
            var bitmap = await LoadAsync(url);
            Dispatcher.UIThread.Post(() =>
            {
                if (GetSource(image) != url)
                {
                    bitmap?.Dispose(); // the control was recycled for another value meanwhile
                    return;
                }
                image.Source = bitmap;
                image.SetValue(IsLoadingProperty, false);
            });
        });
    }

    private static async Task<Bitmap?> LoadAsync(string url)
    {
        try
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme is "http" or "https")
            {
                var bytes = await Http.GetByteArrayAsync(uri);
                using var stream = new MemoryStream(bytes);
                return new Bitmap(stream);
            }
            var path = uri is { IsFile: true } ? uri.LocalPath : url;
            return File.Exists(path) ? new Bitmap(path) : null;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"ImageLoader: could not load '{url}': {ex.Message}");
            return null;
        }
    }
}
