namespace ULauncher.Models;

/// <summary>
/// An icon image shown for a shortcut.
/// </summary>
public sealed class IconAsset
{
}
