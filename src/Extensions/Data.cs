namespace ULauncher.Extensions;

/// <summary>
/// Folders the launcher keeps its per-game data in.
/// </summary>
public static class Data
{
    /// <summary>
    /// One folder per game executable, holding its logo and versions.
    /// </summary>
    public static string GameVersionsFolder => Path.Combine(Config.AppDataFolder, "GameVersions");
}
