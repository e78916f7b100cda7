namespace ULauncher.Services;

/// <summary>
///     The launcher's log, kept by <see cref="FileLoggerService" />.
/// </summary>
public static class Logger
{
    public static void Log(string message) => FileLoggerService.LogInfo(message);
}
