/*
 * Carries three optional paths and reports whether all of them are set.
 */
namespace ULauncher.Models;

public class GameFolders
{
    public string? Win64ExecutablePath { get; set; }
    public string? Win64FolderPath { get; set; }
    public string? ContentFolderPath { get; set; }

    /// <summary>
    /// A path made only of whitespace still counts as set.
    /// </summary>
    public bool IsComplete => !string.IsNullOrEmpty(Win64ExecutablePath)
                            && !string.IsNullOrEmpty(Win64FolderPath)
                            && !string.IsNullOrEmpty(ContentFolderPath);
}
