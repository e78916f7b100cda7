namespace ULauncher;

/// <summary>
///     Process-wide state of the launcher.
/// </summary>
public static class Globals
{
    /// <summary>
    ///     The signed-in session's tokens, loaded or saved by <see cref="Transfer" />; null when signed out.
    /// </summary>
    public static TokenCache? CurrentTokenCache { get; set; }
}
