namespace ULauncher.Extensions;

/// <summary>
/// The launcher's configuration folders.
/// </summary>
public static class Config
{
    /// <summary>
    /// The launcher's data folder (UHub under the user's application data).
    /// </summary>
    public static string AppDataFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UHub");
}
