/*
 * Maps one entry of the releases JSON to Release. Also holds what the update check stores: the
 * chosen update, the last beta entry and the FetchFinished event.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Velopack;

namespace ULauncher;

public struct Release
{
    [JsonPropertyName("version")]
    public string Version { get; set; }

    [JsonPropertyName("identifier")]
    public string Identifier { get; set; }

    [JsonPropertyName("display_string")]
    public string DisplayString { get; set; }

    [JsonPropertyName("url")]
    public string Url { get; set; }

    [JsonPropertyName("file_size")]
    public int FileSize { get; set; }

    [JsonPropertyName("channel")]
    public string Channel { get; set; }

    [JsonPropertyName("updated_at")]
    public DateTimeOffset UpdatedAt { get; set; }

    // compare with ReleaseEntry
    public readonly bool Equals(ReleaseEntry other)
    {
        // All three fields must match. Version is compared as text, so the JSON string must equal
        // the entry's formatted version exactly.
        if (Version != other.Version.ToString())
            return false;
        if (Url != other.BaseUrl)
            return false;
        if (Channel != other.ChannelName)
            return false;
        return true;
    }
}

public static partial class Actions
{
    public static UpdateInfo? LatestRelease { get; private set; }
    public static Release LatestBetaRelease { get; private set; }

    public static List<Release>? PreviousVersions { get; private set; }
    public static List<Release>? PreviousBetaVersions { get; private set; }

    /// <summary>
    /// Starts with an empty handler, so Invoke never meets a null delegate.
    /// </summary>
    public static event EventHandler FetchFinished = delegate { };

    /// <summary>
    /// This is plain negation: true unless LatestRelease targets a ReleaseEntry equal to
    /// LatestBetaRelease, so it is also true before any update has been fetched.
    /// </summary>
    public static bool IsLatestBetaVersion => (LatestRelease?.TargetFullRelease is ReleaseEntry latest && LatestBetaRelease.Equals(latest)) != true;
}
