using Velopack;

namespace ULauncher;

/// <summary>
///     A release of the launcher's releases list as a Velopack asset (a full package at its URL).
/// </summary>
public record ReleaseEntry : VelopackAsset
{
    // Velopack 1.2 assets have no display string or target framework: those two are not kept.
    public ReleaseEntry(string sha1, long size, string baseUrl, string displayString, string channelName, string targetFramework, string version)
    {
        SHA1 = sha1;
        Size = size;
        // FileName holds the same URL as BaseUrl.
        FileName = baseUrl;
        Type = VelopackAssetType.Full;
        // Throws if the version string is not a valid semantic version.
        Version = SemanticVersion.Parse(version);
        BaseUrl = baseUrl;
        ChannelName = channelName;
    }

    public string BaseUrl { get; }
    public string ChannelName { get; }
}
