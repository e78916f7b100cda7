/*
 * Drives the install page's game scan and its manual add through the view models, against a
 * made-up library on disk and a loopback catalog and store server. Each test writes its own
 * manifests and game folders, runs the scan or the add, and then reads FilteredGames,
 * DiscoveredGames, StatusMessage and the games page reached by navigation. The cases cover which
 * folders count as Unreal games, how DLC sub-folders are named, and how games already in the
 * library, or an unreadable library, change the result. The tests change environment variables and
 * the user's data folders, so they share the "Process state" collection.
 */
using Avalonia.Headless.XUnit;
using ULauncher.Models;
using ULauncher.Services;
using ULauncher.ViewModels;
using static ULauncher.Tests.GameLibraryTests;

namespace ULauncher.Tests;

/// <summary>
/// xUnit does not run tests in one collection in parallel, which keeps the fake library, the server
/// variable and the library file from being changed by two tests at once.
/// </summary>
[Collection("Process state")]
public class AddGameTests
{
    /// <summary>
    /// Ironroot is a base game's folder, and it is also the parent of the DLC sub-folders that have
    /// their own Engine folder.
    /// </summary>
    private static readonly string Ironroot = Path.Combine(FakeSteamLibrary.Common, "Ironroot");

    /// <summary>
    /// Takes the page reached through navigation, or makes a new one. It waits until the first load
    /// is done, then runs the scan command and returns the page so the caller can read its lists.
    /// </summary>
    private static async Task<InstallViewModel> Scan(InstallViewModel? install = null)
    {
        install ??= new InstallViewModel();
        await Until(() => !install.IsLoading); // the page's first load, from the cache of an earlier scan or a scan
        await install.ScanForGamesCommand.ExecuteAsync(null);
        return install;
    }

    /// <summary>
    /// Sorting the "&lt;appid&gt; &lt;name&gt;" strings makes the assertions independent of the
    /// order in which the scan finds games.
    /// </summary>
    private static IEnumerable<string> Listed(IEnumerable<Game> games) => games.Select(g => $"{g.AppId} {g.Name}").Order();

    [AvaloniaFact]
    public async Task Scan_lists_the_unreal_games_with_store_data_and_add_to_library_moves_one_to_games()
    {
        // Ironroot's manifest lists 480004 as an installed DLC depot. PebbleGarden gets no Engine
        // folder, only a plain executable, so the scan must skip it.
        using var steam = new FakeSteamLibrary()
            .Manifest("480001", "Lumen Harbor", "LumenHarbor")
            .Manifest("480002", "Ironroot Expedition", "Ironroot", "480004")
            .Manifest("480003", "Pebble Garden", "PebbleGarden");
        FakeSteamLibrary.UnrealGame(Path.Combine(FakeSteamLibrary.Common, "LumenHarbor"), "LumenHarbor");
        FakeSteamLibrary.UnrealGame(Ironroot, "Ironroot");
        // DeepRoots has its own Engine folder inside Ironroot, so it shows up as a separate entry
        // for DLC 480004.
        FakeSteamLibrary.UnrealGame(Path.Combine(Ironroot, "DeepRoots"), "DeepRoots");
        FakeSteamLibrary.Script(Path.Combine(FakeSteamLibrary.Common, "PebbleGarden", "PebbleGarden.exe"), "true");
        // The store answers for all four ids, so the DLC entry takes its name from the store,
        // "Ironroot Expedition: Deep Roots".
        foreach (var (id, name) in new[] { ("480001", "Lumen Harbor"), ("480002", "Ironroot Expedition"), ("480003", "Pebble Garden"), ("480004", "Ironroot Expedition: Deep Roots") })
            steam.StoreNames[id] = name;
        // Only the two base games are in the catalog. The DLC's catalog request gets a 404, so it
        // is listed as unsupported.
        steam.Supported.UnionWith(["480001", "480002"]);

        var main = new MainWindowViewModel();
        // Items[1] is the install page, as the IsType assertion below confirms.
        main.SelectedItem = main.Items[1];
        var install = await Scan(Assert.IsType<InstallViewModel>(main.CurrentPage));

        // Three entries and not four: PebbleGarden is dropped because it has no Engine folder.
        Assert.Equal(["480001 Lumen Harbor True", "480002 Ironroot Expedition True", "480004 Ironroot Expedition: Deep Roots False"],
            install.FilteredGames.Select(g => $"{g.AppId} {g.Name} {g.IsSupported}").Order());
        // The header URLs come from the loopback store's appdetails answer, which points at its
        // own /images/<id>.png.
        Assert.All(install.FilteredGames, g => Assert.Equal($"{steam.Server.Url}/images/{g.AppId}.png", g.HeaderImageUrl));
        Assert.Equal("Found 3 Unreal Engine games (2 supported).", install.StatusMessage);
        Assert.Contains("GAME SCAN STARTED", File.ReadAllText(FileLoggerService.CurrentLogPath));

        // Adding a game switches CurrentPage to the games page, which is why the following lines
        // read main.CurrentPage.
        install.SelectedGame = install.FilteredGames.Single(g => g.AppId == "480001");
        await install.InstallGameCommand.ExecuteAsync(null);
        var games = Assert.IsType<GamesViewModel>(main.CurrentPage);
        await Until(() => !games.IsLoading);
        var game = Assert.Single(games.Games);
        Assert.Equal(("Lumen Harbor", true, $"{steam.Server.Url}/images/480001.png"), (game.Name, game.IsSupported, game.HeaderImageUrl));
        // The Win64 executable is found under <game>/Binaries/Win64, not at the launcher
        // executable in the folder root.
        Assert.EndsWith("LumenHarbor/LumenHarbor/Binaries/Win64/LumenHarbor.exe", game.Win64ExecutablePath);

        // Here the page is reopened without running the scan command. The list comes from the
        // page's first load and no longer holds 480001, which is now in the library.
        main.SelectedItem = main.Items[1];
        install = Assert.IsType<InstallViewModel>(main.CurrentPage);
        await Until(() => !install.IsLoading);
        Assert.Equal(["480002 Ironroot Expedition", "480004 Ironroot Expedition: Deep Roots"], Listed(install.FilteredGames));
    }

    [AvaloniaFact]
    public async Task Add_manually_adds_the_picked_executables_game_or_says_why_not()
    {
        // The fake library is made even though it is empty, because it supplies Root and points
        // the server variable at the loopback.
        using var steam = new FakeSteamLibrary();
        string folder = FakeSteamLibrary.UnrealGame(Path.Combine(FakeSteamLibrary.Root, "elsewhere", "HandMade"), "HandMade");
        string noEngine = Path.Combine(FakeSteamLibrary.Root, "elsewhere", "NoEngine", "Thing.exe");
        FakeSteamLibrary.Script(noEngine, "true");
        var main = new MainWindowViewModel();
        main.SelectedItem = main.Items[1];
        var install = Assert.IsType<InstallViewModel>(main.CurrentPage);
        await Until(() => !install.IsLoading);

        // An executable whose folder has no Engine folder is refused, and the library file is
        // never created.
        await install.AddManualGameAsync(noEngine);
        Assert.StartsWith("Selected folder does not contain an 'Engine' folder.", install.StatusMessage);
        Assert.False(File.Exists(FakeSteamLibrary.LibraryFile));

        // On success the entry's FilePath is the executable's folder, and its AppId gets a
        // "manual_" prefix because there is no store id.
        await install.AddManualGameAsync(Path.Combine(folder, "HandMade.exe"));
        var games = Assert.IsType<GamesViewModel>(main.CurrentPage);
        await Until(() => !games.IsLoading);
        var game = Assert.Single(games.Games);
        Assert.Equal(("HandMade", folder), (game.Name, game.FilePath));
        Assert.StartsWith("manual_", game.AppId);

        // Adding the same executable a second time is refused with a message and no new entry.
        await install.AddManualGameAsync(Path.Combine(folder, "HandMade.exe"));
        Assert.Equal("This game is already in your library.", install.StatusMessage);
    }

    [AvaloniaFact]
    public async Task A_game_already_in_the_library_is_hidden_from_the_scan_and_not_added_twice()
    {
        using var steam = new FakeSteamLibrary()
            .Manifest("480001", "Lumen Harbor", "LumenHarbor")
            .Manifest("480002", "Ironroot Expedition", "Ironroot");
        string lumen = FakeSteamLibrary.UnrealGame(Path.Combine(FakeSteamLibrary.Common, "LumenHarbor"), "LumenHarbor");
        FakeSteamLibrary.UnrealGame(Ironroot, "Ironroot");
        steam.Supported.Add("480001");
        // The library file already holds 480001 before the scan, so the scan has to hide it.
        WriteLibrary(new ManagedGame { AppId = "480001", Name = "Lumen Harbor", FilePath = lumen });

        var install = await Scan();
        Assert.Equal(["480002 Ironroot Expedition"], Listed(install.FilteredGames));
        // 480001 is the only supported game, but it is hidden, so the counts cover only what is
        // listed: 1 game, 0 supported.
        Assert.Equal("Found 1 Unreal Engine games (0 supported).", install.StatusMessage);

        // DiscoveredGames still holds the hidden game. Selecting it directly shows that adding a
        // game again is refused.
        install.SelectedGame = install.DiscoveredGames.Single(g => g.AppId == "480001");
        await install.InstallGameCommand.ExecuteAsync(null);
        Assert.Equal("This game is already managed.", install.StatusMessage);
    }

    [AvaloniaFact]
    public async Task With_an_unreadable_library_the_scan_hides_none_and_add_to_library_keeps_the_file()
    {
        using var steam = new FakeSteamLibrary().Manifest("480001", "Lumen Harbor", "LumenHarbor");
        FakeSteamLibrary.UnrealGame(Path.Combine(FakeSteamLibrary.Common, "LumenHarbor"), "LumenHarbor");
        Directory.CreateDirectory(Path.GetDirectoryName(FakeSteamLibrary.LibraryFile)!);
        // This text is JSON cut off part-way, so the library cannot be parsed.
        File.WriteAllText(FakeSteamLibrary.LibraryFile, "[{\"AppId\":\"480002\",\"Na");

        // Because the library cannot be read, nothing is hidden, and Lumen Harbor is the single
        // listed game.
        var install = await Scan();
        install.SelectedGame = Assert.Single(install.FilteredGames);
        await install.InstallGameCommand.ExecuteAsync(null);

        Assert.StartsWith("Error installing game:", install.StatusMessage);
        // The failed add leaves the broken file byte for byte as it was.
        Assert.Equal("[{\"AppId\":\"480002\",\"Na", File.ReadAllText(FakeSteamLibrary.LibraryFile));
    }

    [AvaloniaTheory]
    [InlineData("Binaries,Content", null, true)]
    [InlineData("Config", null, false)]
    [InlineData("Binaries", "UE4Game-Win64-Shipping.dll", true)]
    [InlineData("Binaries", "steam_api64.dll", false)]
    public async Task An_Engine_folder_counts_with_two_markers_or_an_unreal_library(string markers, string? dll, bool found)
    {
        using var steam = new FakeSteamLibrary().Manifest("480001", "Lumen Harbor", "LumenHarbor");
        // Markers that are passed replace the default Binaries, Content and Config. For example,
        // "Config" alone creates only Engine/Config.
        string folder = FakeSteamLibrary.UnrealGame(Path.Combine(FakeSteamLibrary.Common, "LumenHarbor"), "LumenHarbor", markers.Split(','));
        // The library file is only an empty script under Engine/Binaries/Win64; its name alone
        // decides the case.
        if (dll != null)
            FakeSteamLibrary.Script(Path.Combine(folder, "Engine", "Binaries", "Win64", dll), "");

        var install = await Scan();
        // Engine/Binaries with UE4Game-Win64-Shipping.dll counts as an Engine folder, while
        // Binaries with steam_api64.dll does not.
        Assert.Equal(found ? ["480001 Lumen Harbor"] : [], Listed(install.DiscoveredGames));
    }

    [AvaloniaFact]
    public async Task The_base_game_manifest_is_chosen_among_the_dlc_manifests_sharing_its_folder()
    {
        // The base manifest lists three DLC depots, and each DLC also gets its own manifest with
        // the same installdir. One folder therefore has four manifests, and only 480002 may be
        // listed.
        using var steam = new FakeSteamLibrary().Manifest("480002", "Ironroot Expedition", "Ironroot", "480004", "480005", "480006");
        foreach (string id in new[] { "480004", "480005", "480006" })
            steam.Manifest(id, "Ironroot DLC " + id, "Ironroot");
        FakeSteamLibrary.UnrealGame(Ironroot, "Ironroot");

        var install = await Scan();
        Assert.Equal(["480002 Ironroot Expedition"], Listed(install.DiscoveredGames));
    }

    // A DLC sub-folder (its own Engine folder inside the base game's) is matched to a DLC by: the name of a
    // manifest sharing the base game's folder (tier 1); the only DLC candidate (1b); the store's DLC names (2).
    // Unmatched, it is the base game, and the base game's folder is kept (one entry per AppId).
    [AvaloniaTheory]
    [InlineData("Deep_Roots", "Deep Roots", "", "480004 Deep Roots")]
    [InlineData("DeepRoots", null, "480004=Ironroot Expansion Pass", "480004 Ironroot Expansion Pass")]
    [InlineData("SkyHarbor", null, "480004=Ironroot: Deep Roots;480005=Ironroot: Sky Harbor", "480005 Ironroot: Sky Harbor")]
    [InlineData("Tools", null, "480004=Ironroot: Deep Roots;480005=Ironroot: Sky Harbor", null)]
    public async Task A_dlc_sub_folder_is_matched_to_its_dlc(string subFolder, string? dlcManifest, string storeDlcs, string? expected)
    {
        // Parses "id=name;id=name" into pairs. For example, "480004=Ironroot Expansion Pass"
        // becomes ["480004", "Ironroot Expansion Pass"], and an empty string gives no pairs.
        var dlcs = storeDlcs.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(d => d.Split('=')).ToList();
        // When there is a DLC manifest, the base game lists only 480004, which gets its own
        // manifest. Otherwise the base game lists the DLC ids that have store names.
        using var steam = new FakeSteamLibrary().Manifest("480002", "Ironroot Expedition", "Ironroot", dlcManifest != null ? ["480004"] : dlcs.Select(d => d[0]).ToArray());
        if (dlcManifest != null)
            steam.Manifest("480004", dlcManifest, "Ironroot");
        steam.StoreNames["480002"] = "Ironroot Expedition";
        foreach (var dlc in dlcs)
            steam.StoreNames[dlc[0]] = dlc[1];
        FakeSteamLibrary.UnrealGame(Ironroot, "Ironroot");
        // The sub-folder's name is what gets matched. "Deep_Roots" matches the manifest name "Deep
        // Roots", and "SkyHarbor" matches the store's "Ironroot: Sky Harbor" out of two
        // candidates.
        FakeSteamLibrary.UnrealGame(Path.Combine(Ironroot, subFolder), subFolder);

        var install = await Scan();
        // If "Tools" matches no DLC, it is folded into the base game, so 480002 is listed once.
        Assert.Equal(expected == null ? ["480002 Ironroot Expedition"] : ["480002 Ironroot Expedition", expected], Listed(install.DiscoveredGames));
        // The base game's InstallDir stays the top folder, even when an unmatched sub-folder also
        // has an Engine folder.
        Assert.Equal(Ironroot, install.DiscoveredGames.Single(g => g.AppId == "480002").InstallDir);
    }

    [AvaloniaFact]
    public async Task The_folder_search_finds_the_game_executable_win64_and_content_folders_outside_engine_and_mods()
    {
        using var steam = new FakeSteamLibrary();
        string root = Path.Combine(FakeSteamLibrary.Root, "elsewhere", "Game"), win64 = Path.Combine(root, "Game", "Binaries", "Win64");
        // The largest executable is under Engine, so the search must ignore it even though it is
        // the biggest file.
        FakeSteamLibrary.Script(Path.Combine(root, "Engine", "Binaries", "Win64", "UnrealEditor-Huge.exe"), new string('#', 4000));
        FakeSteamLibrary.Script(Path.Combine(win64, "Game.exe"), new string('#', 400));
        // Game.exe is the expected pick, even though CrashReportClient.exe is larger and Tool.exe
        // is empty.
        FakeSteamLibrary.Script(Path.Combine(win64, "CrashReportClient.exe"), new string('#', 2000));
        FakeSteamLibrary.Script(Path.Combine(win64, "Tool.exe"), "");
        // Content under Win64/Mods must not be taken as the game's Content folder.
        Directory.CreateDirectory(Path.Combine(win64, "Mods", "Content", "Paks"));
        Directory.CreateDirectory(Path.Combine(root, "Game", "Content", "Paks"));
        var install = new InstallViewModel();

        // FindGameFoldersAsync is called directly, with no scan and no library file.
        var folders = await install.FindGameFoldersAsync(root);
        Assert.Equal((Path.Combine(win64, "Game.exe"), win64, Path.Combine(root, "Game", "Content")),
            (folders.Win64ExecutablePath, folders.Win64FolderPath, folders.ContentFolderPath));

        // Once the Content folder is removed, the result is no longer complete.
        Directory.Delete(Path.Combine(root, "Game", "Content"), true);
        Assert.False((await install.FindGameFoldersAsync(root)).IsComplete);
    }
}
