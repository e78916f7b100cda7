using System;

namespace ULauncher.Services;

/// <summary>
///     The one setting that points the launcher's remote services elsewhere: the environment variable
///     ULAUNCHER_SERVER (for example http://127.0.0.1:5080) replaces the scheme, host and port of every
///     remote address the launcher names. Unset, the launcher's own addresses stand.
/// </summary>
public static class RemoteServer
{
    public const string SettingName = "ULAUNCHER_SERVER";

    public static string Rebase(string url)
    {
        string? server = Environment.GetEnvironmentVariable(SettingName);
        // The variable is read on every call, so changing it takes effect without a restart.
        if (string.IsNullOrWhiteSpace(server))
            return url;

        // The trailing slash is trimmed because PathAndQuery starts with "/". The fragment is
        // dropped. Throws if url is not absolute.
        return server.TrimEnd('/') + new Uri(url).PathAndQuery;
    }
}
