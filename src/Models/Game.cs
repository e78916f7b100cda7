/*
 * Holds one game's id, name, install folder, optional UEVersion and header image URL, and two
 * flags with no logic attached.
 */
namespace ULauncher.Models;

public class Game
{
    public string AppId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string InstallDir { get; set; } = string.Empty;
    public string? UEVersion { get; set; }
    public string? HeaderImageUrl { get; set; }
    public bool HasEngineFolder { get; set; }
    public bool IsSupported { get; set; }
}
