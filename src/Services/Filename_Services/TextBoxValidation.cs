using System.Linq;

namespace ULauncher.Services.Filename_Services;

/// <summary>
///     Cleans paths typed or handed over by the shell.
/// </summary>
public class TextBoxValidation
{
    /// <summary>
    ///     The paths without the surrounding blanks and quotes a shell or file association may leave on them.
    /// </summary>
    public string[] CleanFilePaths(string[] paths) => paths.Select(p => p.Trim().Trim('"').Trim()).ToArray();
}
