namespace ULauncher.Utilities;

/// <summary>
/// Marks a method the launcher exports to extensions.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ExportDeclarationAttribute : Attribute
{
}
