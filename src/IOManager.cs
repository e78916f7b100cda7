using System.IO;
using System.Threading.Tasks;

namespace ULauncher;

/// <summary>
///     The launcher's file reads that may find nothing.
/// </summary>
public static class IOManager
{
    /// <summary>
    ///     The file's text, or null when it does not exist or cannot be read.
    /// </summary>
    public static async Task<string?> TryReadTextAsync(string path)
    {
        // A file removed between Exists and the read surfaces as an IOException and gives null.
        // Any other exception propagates to the caller.
        try
        {
            return File.Exists(path) ? await File.ReadAllTextAsync(path) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
