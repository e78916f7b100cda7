namespace ULauncher.Internal.Parser;

/// <summary>
/// A symbol passed to the advanced search window of an extension.
/// </summary>
public sealed class SymbolData
{
}
