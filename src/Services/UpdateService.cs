using System;
using System.Threading.Tasks;
using Velopack;
using Velopack.Sources;

namespace ULauncher.Services;

/// <summary>
/// Velopack-based auto-update service.
/// </summary>
public class UpdateService
{
    private static string UpdateUrl => RemoteServer.Rebase("https://updates.example/suite");

    private readonly UpdateManager? _updateManager;
    private readonly bool _isInstalled;
    private readonly string? _currentVersion;
    private UpdateInfo? _updateInfo;

    /// <summary>
    /// Any failure here leaves the manager null; checks then return false and download or apply
    /// calls throw.
    /// </summary>
    public UpdateService()
    {
        try
        {
            var source = new SimpleWebSource(UpdateUrl);
            _updateManager = new UpdateManager(source);
            _isInstalled = _updateManager.IsInstalled;
            _currentVersion = _updateManager.CurrentVersion?.ToString();
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Velopack not available (dev mode): {ex.Message}");
            _updateManager = null;
            _isInstalled = false;
            _currentVersion = null;
        }
    }

    public string? CurrentVersion => _currentVersion;
    public bool IsInstalled => _isInstalled;
    public UpdateInfo? PendingUpdate => _updateInfo;

    public async Task<bool> CheckForUpdatesAsync()
    {
        // A copy that is not installed never checks and always reports no update.
        if (_updateManager == null || !IsInstalled)
            return false;

        try
        {
            // Null when nothing newer exists; stored, so a later empty check clears the pending
            // update.
            _updateInfo = await _updateManager.CheckForUpdatesAsync();
            return _updateInfo != null;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error checking for updates: {ex.Message}");
            return false;
        }
    }

    public async Task DownloadUpdateAsync(Action<int>? progress = null)
    {
        if (_updateManager == null)
            throw new InvalidOperationException("Update manager not available.");
        // DownloadUpdateAsync needs a successful CheckForUpdatesAsync first.
        if (_updateInfo == null)
            throw new InvalidOperationException("No update available. Call CheckForUpdatesAsync first.");

        // With a null progress callback the reports are dropped.
        await _updateManager.DownloadUpdatesAsync(_updateInfo, p => progress?.Invoke(p));
    }

    /// <summary>
    /// Applies pending update and restarts the app with optional arguments.
    /// </summary>
    public void ApplyUpdateAndRestart(string[]? restartArgs = null)
    {
        if (_updateManager == null)
            throw new InvalidOperationException("Update manager not available.");
        if (_updateInfo == null)
            throw new InvalidOperationException("No update available to apply.");

        // Velopack exits this process to apply the update and restart, so this call does not
        // return normally.
        _updateManager.ApplyUpdatesAndRestart(_updateInfo, restartArgs);
    }

    /// <summary>
    /// Applies pending update and exits the app.
    /// </summary>
    public void ApplyUpdateOnExit()
    {
        if (_updateManager == null)
            throw new InvalidOperationException("Update manager not available.");
        if (_updateInfo == null)
            throw new InvalidOperationException("No update available to apply.");

        _updateManager.ApplyUpdatesAndExit(_updateInfo);
    }

    public async Task<bool> UpdateAndRestartAsync(Action<int>? progress = null)
    {
        // False covers both no update and no update manager; download errors propagate as
        // exceptions.
        if (!await CheckForUpdatesAsync())
            return false;

        await DownloadUpdateAsync(progress);
        ApplyUpdateAndRestart();
        return true;
    }
}
