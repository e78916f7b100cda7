/*
 * Exposes a process-wide ExtensionManager, forwards toast requests to Toast.Show, and holds the
 * ExtensionContext currently in use. The instance is created lazily and recorded by the
 * constructor; CurrentContext starts as a context named "Null" until a caller replaces it.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Text.Json;
using ULauncher.Internal.UI;
using ULauncher.Models;

namespace ULauncher.Utilities;

public class ExtensionManager
{
    // ==========================================================
    // Singleton Pattern
    // ==========================================================
    private static ExtensionManager? _instance;

    /// <summary>
    /// Nothing assigns _instance here: the constructor stores itself, so the first read creates and
    /// keeps one instance and later reads return it.
    /// </summary>
    public static ExtensionManager Instance =>
        _instance ?? new ExtensionManager();

    public ExtensionManager()
    {
        // Every construction overwrites the stored instance, so the last ExtensionManager built
        // becomes the one Instance returns.
        _instance = this;
    }

    [ExportDeclaration]
    public static void ShowToast(string text, ToastOptions? options = null) =>
        Toast.Show(text, options);

    // ==========================================================
    // EXECUTION MANAGEMENT
    // ==========================================================
    /// <summary>
    /// Execution Management (Dependency Injection)
    /// </summary>
    public ExtensionContext CurrentContext { get; set; } = new("Null");
}
