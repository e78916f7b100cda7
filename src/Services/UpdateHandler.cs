using System;
using System.Threading.Tasks;
using ULauncher.Utils;
using Velopack;
using Velopack.Sources;

namespace ULauncher.Services.Downloads;

/// <summary>
///     The update step of the launcher's start: the launcher's one update check (UpdateService's, through
///     <see cref="ProjectUpdateChecker" />), then <see cref="UpdatedOrRegular" /> with whether an update is available.
///     A build Velopack did not install is in development mode: no update.
/// </summary>
public static class UpdateHandler
{
    public static event Action<bool>? UpdatedOrRegular;

    // The check's source and options are UpdateService's own; the ones given here are not used.
    public static async Task InitAsync(IUpdateSource source, UpdateOptions options)
    {
        await Task.Yield(); // App subscribes to UpdatedOrRegular right after this call
        UpdatedOrRegular?.Invoke(await ProjectUpdateChecker.Instance.CheckForUpdatesAsync());
    }
}
