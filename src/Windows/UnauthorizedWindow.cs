namespace ULauncher.Windows;

/// <summary>
///     Shown instead of the launcher when it was not started with administrator rights.
/// </summary>
public class UnauthorizedWindow() : GateWindow("USuite needs administrator rights. Please restart it as administrator.");
