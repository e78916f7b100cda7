using Avalonia.Controls;
using Avalonia.Input;
using FluentAvalonia.UI.Controls;
using ULauncher.Internal.Parser;

namespace ULauncher.Models;

/// <summary>
/// The Extension Execution Context.
///
/// This object acts as a "sandboxed" container. It holds all delegates (methods)
/// that the core application provides to the extension.
/// 
/// Extensions do not call 'new ExtensionContext()'. They receive this object
/// as an argument in their Ready(context) method.
/// </summary>
public class ExtensionContext(string name)
{
    // === API Delegates ===
    // The Core App 'injects' these delegates before calling Ready().
    public string ExtensionUniqueName { get; } = name;

    /// <summary>
    /// Set by the core app through an object initializer before Ready. Any delegate left unset is
    /// null.
    /// </summary>
    public Func<string, SymbolData?, Task> OpenAdvanceSearchWindow { get; init; }
    public Action<string> SetTextBoxText { get; init; }
    public Action<TextBox, string> ExecuteCommandOnTextBox { get; init; }
    public Func<List<DataGridItem>, Task<DataGridItem?>> ShowSelectionWindow { get; init; }
}
