namespace ULauncher.Models;

/// <summary>
/// A log line raised by ApplicationDetails.LogGenerated.
/// </summary>
public sealed class LogEntry
{
}
