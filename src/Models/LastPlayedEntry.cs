namespace ULauncher.Models;

/// <summary>
/// A game's entry in lastplayed.json.
/// </summary>
public class LastPlayedEntry
{
    /// <summary>
    /// Time played, in seconds.
    /// </summary>
    public double duration { get; set; }

    /// <summary>
    /// When the game was last played.
    /// </summary>
    public DateTime timestamp { get; set; }
}
