using System;
using ULauncher.Utils;
using Velopack;
using Semver = NuGet.Versioning.NuGetVersion;

namespace ULauncher;

public static partial class Actions
{
    // The launcher's data folder, and its GitHub repository.
    public const string APP_NAME = "UHub";
    public const string GIT_USER = "example-dev";
    public const string GIT_REPO = "ULauncher";

    /// <summary>
    /// DateTime.MinValue until the first check, so that check is never throttled.
    /// </summary>
    private static DateTime _FetchingReleasesTime;
    public static bool NowFetchingReleases { get; private set; }
    public static bool IsUpToDate { get; private set; } = true;

    /// <summary>
    /// The target goes through its string form into NuGetVersion. Equal versions do not count as
    /// newer.
    /// </summary>
    public static bool IsNewerThan(this UpdateInfo update, Semver version) =>
        new Semver(update.TargetFullRelease.Version.ToString()) > version;

    public static class UpdateActions
    {
        /// <summary>
        ///     Downloads and applies the update, then restarts, through the launcher's update check (UpdateService's).
        /// </summary>
        public static void DownloadUpdates() => _ = ProjectUpdateChecker.Instance.UpdateAndRestartAsync();
    }
}
