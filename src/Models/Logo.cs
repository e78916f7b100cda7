namespace ULauncher.Models;

/// <summary>
/// A game's logo.
/// </summary>
public sealed class Logo
{
}
