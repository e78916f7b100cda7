/*
 * Appends timestamped, level-tagged lines to a log file under the user's application data folder,
 * choosing the file name once when the static constructor runs. The constructor then prunes older
 * run files. If any of these steps throws, logging falls back to a fixed file in the temp folder.
 * All writes go through one lock and swallow their errors, so a failed write is dropped rather
 * than raised to the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace ULauncher.Services;

/// <summary>
/// Simple file logger static class - no dependencies using native .NET libraries.
/// Logs are saved to %APPDATA%\UHub\logs\ with automatic cleanup of old logs.
/// </summary>
public static class FileLoggerService
{
    private static readonly string LogDirectory;
    private static readonly string LogFilePath;
    private static readonly object LockObj = new();

    static FileLoggerService()
    {
        LogDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UHub", "logs");

        try
        {
            Directory.CreateDirectory(LogDirectory);
            // The zero-padded year-to-second format makes file names sort in time order, which
            // CleanupOldLogs relies on. Two launches within the same second get the same name and
            // share one file.
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            LogFilePath = Path.Combine(LogDirectory, $"scan_{timestamp}.log");

            // Clean old logs (keep last 10)
            CleanupOldLogs(10);
        }
        catch
        {
            // Reached only if creating the folder or building the name fails. Because the name is
            // fixed, every run that falls back appends to the same temp file.
            LogFilePath = Path.Combine(Path.GetTempPath(), "usuite_scan.log");
        }
    }

    public static string CurrentLogPath => LogFilePath;
    public static string LogsDirectory => LogDirectory;

    public static void LogInfo(string message) => WriteLog("INFO", message);
    public static void LogWarning(string message) => WriteLog("WARN", message);

    public static void LogError(string message, Exception? ex = null)
    {
        var fullMessage = new StringBuilder(message);
        if (ex != null)
        {
            fullMessage.AppendLine();
            fullMessage.AppendLine($"  Exception: {ex.GetType().Name}: {ex.Message}");
            fullMessage.AppendLine($"  StackTrace: {ex.StackTrace}");
            if (ex.InnerException != null)
            {
                fullMessage.AppendLine($"  InnerException: {ex.InnerException.GetType().Name}: {ex.InnerException.Message}");
            }
        }
        WriteLog("ERROR", fullMessage.ToString());
    }

    /// <summary>
    /// Writes a banner with 60 '=' characters above and below the name, without a timestamp or
    /// level.
    /// </summary>
    public static void LogSection(string sectionName)
    {
        WriteToFile($"\n{new string('=', 60)}\n  {sectionName}\n{new string('=', 60)}\n");
    }

    private static void WriteLog(string level, string message)
    {
        var timestamp = DateTime.Now.ToString("HH:mm:ss.fff");
        // The entry ends with a bare \n, while LogError's exception lines use AppendLine and so
        // end with the platform newline.
        var line = $"[{timestamp}] [{level}] {message}\n";
        WriteToFile(line);
    }

    private static void WriteToFile(string content)
    {
        // The lock serializes appends only between threads of this process.
        lock (LockObj)
        {
            try
            {
                File.AppendAllText(LogFilePath, content);
            }
            catch
            {
                // Silent fail for logging
            }
        }
    }

    private static void CleanupOldLogs(int keepCount)
    {
        try
        {
            // Newest names come first, and the first keepCount names are kept. For example, 12
            // files with keepCount 10 lose the two oldest. The current run's file is not written
            // yet, so up to 11 files remain afterward.
            var logFiles = Directory.GetFiles(LogDirectory, "scan_*.log")
                .OrderByDescending(f => f)
                .Skip(keepCount)
                .ToList();

            foreach (var file in logFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                    // Skip files that cannot be deleted
                }
            }
        }
        catch
        {
            // Silent fail for cleanup
        }
    }
}
