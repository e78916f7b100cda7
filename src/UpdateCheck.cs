/*
 * Checks for a newer launcher release at most once an hour unless forced. CheckForUpdates stamps
 * the time and asks the releases endpoint. Its success handler parses the list and picks a target:
 * the first release in debug builds, otherwise the last one on the configured channel. It compares
 * that target with the version from the metadata file, or the target's own version, and starts the
 * download when newer. Whatever happens, the handler clears NowFetchingReleases and raises
 * FetchFinished.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using Velopack;
using Velopack.Sources;
using ULauncher.Views.Pages;
using Semver = NuGet.Versioning.NuGetVersion;

namespace ULauncher;

public static partial class Actions
{
    public record AppVersion
    {
        public string? Version { get; init; }
        public string? Branch { get; init; }

        public AppVersion(string? version, string? branch)
        {
            Version = version;
            Branch = branch;
        }
    }

    /// <summary>
    /// Creates the APP_NAME folder under ApplicationData on every read when it is missing, so the
    /// returned file path has an existing parent.
    /// </summary>
    private static string VersionMetadataPath
    {
        get
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!Directory.Exists(Path.Join(appData, APP_NAME)))
                Directory.CreateDirectory(Path.Join(appData, APP_NAME));
            return Path.Join(appData, APP_NAME, "version");
        }
    }

    public static void CheckForUpdates(bool force = false)
    {
        // Example: after a fetch at 10:00, the earliest time an unforced call proceeds is 11:00,
        // so a call at 10:30 returns at once.
        if (!force && _FetchingReleasesTime + TimeSpan.FromHours(1) > DateTime.Now)
            return;

        // check for updates
        NowFetchingReleases = true;
        // Stamped before the request, so a failed fetch still blocks unforced checks for the next
        // hour.
        _FetchingReleasesTime = DateTime.Now;
        FetchReleases();
        return;

        void FetchReleases()
        {
            Http client = new();

            // This handler is async void, so nothing awaits it. The try/catch keeps failures such
            // as a bad JSON body or an unparsable version from escaping, and finally runs even
            // after the early return for a missing channel.
            async void OnSuccess(string response)
            {
                try
                {
                    Release[] releases = JsonSerializer.Deserialize<Release[]>(response) ?? [];

                    if (Globals.DEBUG)
                    {
                        // An empty list throws here and ends in the catch below.
                        Release release = releases[0];

                        ReleaseEntry asset = new(
                            "sha123",
                            release.FileSize,
                            release.Url,
                            release.DisplayString,
                            release.Channel,
                            "6.0.0",
                            release.Version);

                        LatestRelease = new UpdateInfo(asset, false, asset);
                    }
                    else
                    {
                        int channelIndex = Array.FindLastIndex(releases, x => string.Equals(x.Channel, Globals.ReleaseChannel, StringComparison.OrdinalIgnoreCase));
                        if (channelIndex < 0)
                            return; // no release on this channel: nothing to update to
                        // assets is built from every release in order, so assets[channelIndex] is
                        // the same release FindLastIndex chose. Example: stable 1.0, beta 1.1,
                        // stable 1.2 with channel "Stable" gives index 2, the 1.2 entry, since the
                        // match ignores case.
                        VelopackAsset[] assets = [.. releases.Select(r =>
                            new VelopackAsset { PackageId = r.Identifier, Version = SemanticVersion.Parse(r.Version), Size = r.FileSize, FileName = r.Url, Type = VelopackAssetType.Full })];

                        // create the update info
                        GithubSource source = new(
                            $"https://api.github.com/repos/{GIT_USER}/{GIT_REPO}",
                            null,
                            false);

                        UpdateManager manager = new(source);
                        LatestRelease = new UpdateInfo
                        (
                            assets[channelIndex],
                            false,
                            manager.CurrentVersion is not null
                                ? new VelopackAsset
                                {
                                    Version = manager.CurrentVersion,
                                    Type = VelopackAssetType.Full,
                                }
                                : null
                        );
                    }

                    // eventually retrieve version and branch info from storage - done after an update to persist version number
                    string version = LatestRelease.TargetFullRelease.Version.ToString();
                    string channel = Globals.ReleaseChannel;

                    // A non-empty metadata file overrides the version taken from the target
                    // release. The file is read twice, once to test it and once to parse it.
                    if (!string.IsNullOrEmpty(await IOManager.TryReadTextAsync(VersionMetadataPath)))
                    {
                        string versionJson = await IOManager.TryReadTextAsync(VersionMetadataPath);
                        AppVersion? av = JsonSerializer.Deserialize<AppVersion>(versionJson);

                        if (av is not null)
                        {
                            version = av.Version!;
                            channel = av.Branch!;
                        }
                    }

                    // set latest beta version
                    LatestBetaRelease = releases.LastOrDefault(x => x.Version.EndsWith("b"));

                    // Drops everything from the first dash before parsing, so "1.2.3-beta" becomes
                    // "1.2.3".
                    int dashIndex = version.IndexOf('-');
                    Semver v = new(dashIndex >= 0 ? version[..dashIndex] : version);
                    if (LatestRelease?.IsNewerThan(v) == true)
                    {
                        IsUpToDate = false;
                        HomePage.Instance?.UpdateButtonState();

                        UpdateActions.DownloadUpdates();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Releases failed: {ex.Message}");
                }
                finally
                {
                    NowFetchingReleases = false;
                    FetchFinished.Invoke(null, EventArgs.Empty);
                }
            }

            client.SendRequest(APIEndpoint.Releases, onSuccess: OnSuccess);
        }
    }
}
