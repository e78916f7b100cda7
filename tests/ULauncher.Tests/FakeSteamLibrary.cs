using System.Net;
using System.Text.Json;
using ULauncher.Services;

namespace ULauncher.Tests;

/// <summary>
///     A made-up Steam library where the launcher looks for Steam (LocalApplicationData/Steam, which is
///     $HOME/.local/share/Steam on Linux): libraryfolders.vdf, appmanifest_&lt;id&gt;.acf files and game folders
///     under steamapps/common; plus the catalog and the Steam store on loopback, with ULAUNCHER_SERVER pointed
///     at them. It changes process state (use it in the "Process state" collection); Dispose removes the
///     library, the launcher's library file (UHub/managed_games.json) and restores ULAUNCHER_SERVER.
/// </summary>
public sealed class FakeSteamLibrary : IDisposable
{
    /// <summary>
    /// Read before the constructor overwrites it, so Dispose can put back the caller's value; null
    /// removes the variable again.
    /// </summary>
    private readonly string? _server = Environment.GetEnvironmentVariable(RemoteServer.SettingName);

    public FakeSteamLibrary()
    {
        Assert.StartsWith(TestApp.Home, Root); // it deletes the folder: never a real Steam
        // Clears leftovers of an earlier run, including the launcher's library file, so each test
        // starts with no managed games.
        Delete();
        Directory.CreateDirectory(Common);
        // The one library listed is Root itself, so manifests written to Root/steamapps and
        // folders under Common are found there.
        File.WriteAllText(Path.Combine(Root, "steamapps", "libraryfolders.vdf"),
            $"\"libraryfolders\"\n{{\n\t\"0\"\n\t{{\n\t\t\"path\"\t\t\"{Root}\"\n\t}}\n}}\n");
        Server = new Loopback(Answer);
        // Set only once the server is listening; the launcher reaches both the catalog and the
        // store through this setting.
        Environment.SetEnvironmentVariable(RemoteServer.SettingName, Server.Url);
    }

    public static string Root => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Steam");
    public static string Common => Path.Combine(Root, "steamapps", "common");
    public static string LibraryFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UHub", "managed_games.json");

    public Loopback Server { get; }

    /// <summary>App id -> the store's name; its header image is the server's /images/&lt;id&gt;.png. Others: 404.</summary>
    public Dictionary<string, string> StoreNames { get; } = [];

    /// <summary>App ids the catalog supports (200); others: 404.</summary>
    public HashSet<string> Supported { get; } = [];

    /// <summary>appmanifest_&lt;appId&gt;.acf; each DLC id is the dlcappid of an installed depot.</summary>
    public FakeSteamLibrary Manifest(string appId, string name, string installDir, params string[] dlcAppIds)
    {
        // Each DLC becomes a depot "<dlc>1" carrying its dlcappid; DLC "480100" gives depot
        // "4801001".
        string depots = string.Concat(dlcAppIds.Select(id =>
            $"\t\t\"{id}1\"\n\t\t{{\n\t\t\t\"manifest\"\t\t\"1\"\n\t\t\t\"dlcappid\"\t\t\"{id}\"\n\t\t}}\n"));
        File.WriteAllText(Path.Combine(Root, "steamapps", $"appmanifest_{appId}.acf"),
            $"\"AppState\"\n{{\n\t\"appid\"\t\t\"{appId}\"\n\t\"name\"\t\t\"{name}\"\n\t\"installdir\"\t\t\"{installDir}\"\n" +
            $"\t\"InstalledDepots\"\n\t{{\n\t\t\"{appId}1\"\n\t\t{{\n\t\t\t\"manifest\"\t\t\"1\"\n\t\t}}\n{depots}\t}}\n}}\n");
        return this;
    }

    /// <summary>
    ///     An Unreal Engine game folder: Engine/ holding the markers, &lt;game&gt;/Binaries/Win64/&lt;game&gt;.exe (a
    ///     script that creates &lt;folder&gt;/ran when run), &lt;game&gt;/Content/Paks and the launcher &lt;game&gt;.exe
    ///     at the root. Returns the folder.
    /// </summary>
    public static string UnrealGame(string folder, string game, params string[] engineMarkers)
    {
        // Passing markers replaces the default set, so a test can build an Engine folder that
        // lacks one of them.
        foreach (string marker in engineMarkers.Length > 0 ? engineMarkers : ["Binaries", "Content", "Config"])
            Directory.CreateDirectory(Path.Combine(folder, "Engine", marker));
        Directory.CreateDirectory(Path.Combine(folder, game, "Content", "Paks"));
        // Only this executable creates <folder>/ran, so a test sees which file was launched by
        // waiting for that file.
        Script(Path.Combine(folder, game, "Binaries", "Win64", game + ".exe"), $"touch '{Path.Combine(folder, "ran")}'");
        Script(Path.Combine(folder, game + ".exe"), "true");
        return folder;
    }

    public static void Script(string path, string command)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, $"#!/bin/sh\n{command}\n");
        // Mode 0700: without the execute bit the shebang script could not be started.
        // File.SetUnixFileMode throws on Windows.
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    private (int, byte[]) Answer(HttpListenerRequest request)
    {
        // A request without appids gets "", which matches no store name and so gets 404.
        string path = request.Url!.AbsolutePath, id = request.QueryString["appids"] ?? "";
        if (path.StartsWith("/api/v1/games/steam/"))
            return (Supported.Contains(path["/api/v1/games/steam/".Length..]) ? 200 : 404, Loopback.Text("{}"));
        if (path == "/api/appdetails" && StoreNames.TryGetValue(id, out string? name))
            return (200, JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, object>
            {
                [id] = new { success = true, data = new { name, header_image = $"{Server.Url}/images/{id}.png" } }
            }));
        return (404, Loopback.Text("{}"));
    }

    private static void Delete()
    {
        if (Directory.Exists(Root))
            Directory.Delete(Root, true);
        File.Delete(LibraryFile);
    }

    public void Dispose()
    {
        // Restored before deleting, so a failure while deleting still leaves later tests with the
        // caller's server.
        Environment.SetEnvironmentVariable(RemoteServer.SettingName, _server);
        Server?.Dispose();
        Delete();
    }
}
