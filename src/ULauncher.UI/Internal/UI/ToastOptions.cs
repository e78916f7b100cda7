namespace ULauncher.Internal.UI;

/// <summary>
/// Options of a toast shown by <see cref="Toast.Show"/>.
/// </summary>
public sealed class ToastOptions
{
}
