namespace ULauncher.Windows;

/// <summary>
///     Shown instead of the launcher when it was started from the user's home folder.
/// </summary>
public class WrongDirectoryWindow() : GateWindow("USuite can't run from your home folder. Please start it from its own folder.");
