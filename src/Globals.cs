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

    /// <summary>
    ///     True in a Debug build.
    /// </summary>
    public static bool DEBUG =>
#if DEBUG
        true;
#else
        false;
#endif

    /// <summary>
    ///     The release channel whose releases the launcher updates to.
    /// </summary>
    public static string ReleaseChannel { get; set; } = "stable";
}
