/*
 * Exercises the game detail page's view model against a loopback server. The server serves a
 * ULoader version and zip, answers the license call with 403 and gives 404 for everything else.
 * Each test builds a game folder under a unique root, saves the library JSON that the page reads,
 * and polls page properties, because the page loads and saves without being awaited. The
 * constructor points the server variable at the loopback and Dispose restores it. xUnit makes a
 * new instance for each test, so every test gets its own server and version field.
 */
using System.IO.Compression;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ULauncher.Models;
using ULauncher.Services;
using ULauncher.ViewModels;
using ULauncher.Views;

namespace ULauncher.Tests;

/// <summary>
///     A game's page (J4): ULoader from a loopback server, its settings in uloader.ini, removing the game,
///     UEditor 2 behind sign-in. The page reads and writes managed_games.json in the shared data folder.
/// </summary>
[Collection("Process state")]
public sealed class GameDetailTests : IDisposable
{
    /// <summary>
    /// This is the same library file that the launcher reads and writes. The tests seed it and read
    /// it back to check what the page saved.
    /// </summary>
    private static readonly string LibraryPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "UHub", "managed_games.json");

    /// <summary>
    /// A new GUID per instance keeps each test's game folders apart.
    /// </summary>
    private readonly string _root = Path.Combine(TestApp.Home, "game-detail-" + Guid.NewGuid().ToString("N"));
    private readonly string? _server = Environment.GetEnvironmentVariable(RemoteServer.SettingName);
    private readonly Loopback _store;
    /// <summary>
    /// The route lambda reads this field at request time, so a theory can set the remote version
    /// before the page asks for it.
    /// </summary>
    private string _remoteVersion = "1.0.0";

    public GameDetailTests()
    {
        // The routes give version.txt with a trailing newline, a two-entry ULoader.zip, and a 403
        // license answer that stands for being signed out.
        _store = new Loopback(req => req.Url!.AbsolutePath switch
        {
            "/suite/uloader/version.txt" => (200, Loopback.Text(_remoteVersion + "\n")),
            "/suite/uloader/ULoader.zip" => (200, Zip("ULoader.dll", "dwmapi.dll")),
            "/api/v1/user/license" => (403, Loopback.Text("{}")),
            _ => (404, Loopback.Text("{}")),
        });
        Environment.SetEnvironmentVariable(RemoteServer.SettingName, _store.Url);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(RemoteServer.SettingName, _server);
        _store.Dispose();
    }

    /// <summary>
    /// Each entry's contents equal its name, so a test can check that ULoader.dll holds the text
    /// "ULoader.dll". leaveOpen lets the stream be read after the archive is disposed, which is
    /// when the archive finishes writing.
    /// </summary>
    private static byte[] Zip(params string[] names)
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
            foreach (var name in names)
                using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    writer.Write(name);
        return ms.ToArray();
    }

    /// <summary>
    /// Lays out &lt;root&gt;/&lt;appId&gt;/Game/Binaries/Win64/Game.exe and Game/Content/Paks. The
    /// names in uloaderFiles are only recorded as tracked files; no files are created for them.
    /// </summary>
    private ManagedGame Game(string appId = "480001", params string[] uloaderFiles)
    {
        var folder = Path.Combine(_root, appId);
        var game = new ManagedGame
        {
            AppId = appId, Name = "Lumen Harbor", FilePath = folder,
            Win64FolderPath = Path.Combine(folder, "Game", "Binaries", "Win64"),
            ContentFolderPath = Path.Combine(folder, "Game", "Content"),
            ULoaderInstalledFiles = [.. uloaderFiles],
        };
        game.Win64ExecutablePath = Path.Combine(game.Win64FolderPath, "Game.exe");
        Directory.CreateDirectory(Path.Combine(game.ContentFolderPath, "Paks"));
        Directory.CreateDirectory(game.Win64FolderPath);
        File.WriteAllText(game.Win64ExecutablePath, "game");
        return game;
    }

    /// <summary>
    /// Called with no games, it writes "[]", which is an empty library rather than a missing one.
    /// </summary>
    private static void SaveLibrary(params ManagedGame[] games)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(LibraryPath)!);
        File.WriteAllText(LibraryPath, JsonSerializer.Serialize(games));
    }

    private static List<ManagedGame> Library() => JsonSerializer.Deserialize<List<ManagedGame>>(File.ReadAllText(LibraryPath))!;

    /// <summary>
    /// Checks up to 250 times, 20 ms apart, which is about five seconds. The final check is
    /// asserted, so a timeout fails the test.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 250 && !condition(); i++) await Task.Delay(20);
        Assert.True(condition());
    }

    [AvaloniaFact]
    public async Task Install_ULoader_from_the_store_then_uninstall_removes_exactly_its_files()
    {
        var game = Game();
        SaveLibrary(game);
        var page = new GameDetailViewModel(game);
        // The banner shows while ULoader is not installed.
        await Until(() => page.ShowULoaderBanner);

        await page.InstallULoaderCommand.ExecuteAsync(null);

        var win64 = game.Win64FolderPath!;
        Assert.True(page.HasULoaderInstalled);
        Assert.False(page.ShowULoaderBanner);
        Assert.Equal("1.0.0", File.ReadAllText(Path.Combine(win64, "version.txt")));
        Assert.Equal("ULoader.dll", File.ReadAllText(Path.Combine(win64, "ULoader.dll")));
        // Installing also writes uloader.ini with default values, such as a scan timeout of 60.
        Assert.Contains("scan_timeout_seconds=60", File.ReadAllText(Path.Combine(win64, "uloader.ini")));
        // Only the two zip entries and version.txt are tracked; uloader.ini is not.
        Assert.Equal(["ULoader.dll", "dwmapi.dll", "version.txt"], Library().Single().ULoaderInstalledFiles);

        await page.UninstallULoaderCommand.ExecuteAsync(null);

        // Uninstalling deletes only the tracked files, so uloader.ini is left next to Game.exe.
        Assert.Equal(["Game.exe", "uloader.ini"], Directory.GetFiles(win64).Select(Path.GetFileName).Order());
        Assert.Empty(Library().Single().ULoaderInstalledFiles);
        Assert.True(page.ShowULoaderBanner);
    }

    [AvaloniaFact]
    public async Task A_changed_setting_rewrites_uloader_ini_and_Reset_restores_the_defaults()
    {
        var game = Game();
        SaveLibrary(game);
        var ini = Path.Combine(game.Win64FolderPath!, "uloader.ini");
        File.WriteAllText(ini, "[Scan]\nscan_max_retries=4\n");
        var page = new GameDetailViewModel(game);
        // The page reads 4 from the ini. The setting the file leaves out keeps its default, which
        // is 3 after Reset.
        await Until(() => page.ScanMaxRetries == 4);

        // Setting properties rewrites the ini without an explicit save, so the test waits for the
        // last change to reach the file.
        page.ScanTimeoutSeconds = 90;
        page.LoadLogicMods = true;
        await Until(() => File.ReadAllText(ini).Contains("load_logic_mods=true"));

        // A new page reads the settings back from the file, not from the first page.
        var reopened = new GameDetailViewModel(game);
        await Until(() => reopened.ScanTimeoutSeconds == 90);
        Assert.True(reopened.LoadLogicMods);

        await reopened.ResetULoaderSettingsCommand.ExecuteAsync(null);
        Assert.Contains("scan_timeout_seconds=60", File.ReadAllText(ini));
        Assert.Contains("scan_max_retries=3", File.ReadAllText(ini));
        Assert.Contains("load_logic_mods=false", File.ReadAllText(ini));
    }

    [AvaloniaFact]
    public async Task Remove_deletes_the_entry_and_the_installed_files_and_goes_back()
    {
        // Two ULoader files and two UEditor 2 files are tracked. Game.pak is not tracked and must
        // survive the removal.
        var game = Game("480001", "ULoader.dll", "version.txt");
        game.UEditor2InstalledFiles = ["UEditor2_P.pak", "version.txt"];
        var other = Game("480002");
        SaveLibrary(game, other);
        var paks = Path.Combine(game.ContentFolderPath!, "Paks");
        foreach (var file in new[] { Path.Combine(game.Win64FolderPath!, "ULoader.dll"), Path.Combine(game.Win64FolderPath!, "version.txt"), Path.Combine(paks, "UEditor2_P.pak"), Path.Combine(paks, "version.txt"), Path.Combine(paks, "Game.pak") })
            File.WriteAllText(file, "x");
        var page = new GameDetailViewModel(game);
        await Until(() => page.HasULoaderInstalled && page.HasUEditor2Installed);
        var deleted = false;
        page.GameDeletedRequested += (_, _) => deleted = true;

        await page.DeleteGameCommand.ExecuteAsync(null);

        Assert.True(deleted);
        // Only the removed game's entry goes; the other game stays in the library.
        Assert.Equal(["480002"], Library().Select(g => g.AppId));
        Assert.Equal(["Game.exe"], Directory.GetFiles(game.Win64FolderPath!).Select(Path.GetFileName));
        Assert.Equal(["Game.pak"], Directory.GetFiles(paks).Select(Path.GetFileName));
    }

    [AvaloniaFact]
    public async Task Remove_with_an_unreadable_library_reports_the_error_and_keeps_the_file()
    {
        var game = Game();
        SaveLibrary(game, Game("480002"));
        var page = new GameDetailViewModel(game);
        await Until(() => page.ShowULoaderBanner);
        // The file is cut to 40 characters after the page has loaded, so it is the removal that
        // meets unreadable JSON.
        var truncated = File.ReadAllText(LibraryPath)[..40];
        File.WriteAllText(LibraryPath, truncated);
        var deleted = false;
        page.GameDeletedRequested += (_, _) => deleted = true;

        await page.DeleteGameCommand.ExecuteAsync(null);

        Assert.False(deleted);
        Assert.StartsWith("Error removing game:", page.StatusMessage);
        // The failed removal neither rewrites the file nor raises GameDeletedRequested.
        Assert.Equal(truncated, File.ReadAllText(LibraryPath));
    }

    [AvaloniaFact]
    public async Task UEditor_2_signed_out_goes_to_the_login_page_and_Back_to_the_games()
    {
        // The library is empty and the game is opened directly through the games page's command.
        SaveLibrary();
        var game = Game();
        var main = new MainWindowViewModel();
        var window = new MainWindow { DataContext = main };
        window.Show();
        ((GamesViewModel)main.CurrentPage).OpenGameCommand.Execute(game);
        // RunJobs runs the pending dispatcher work, so the window builds the view for the new page
        // before it is checked.
        Dispatcher.UIThread.RunJobs();
        Assert.Single(window.GetVisualDescendants().OfType<GameDetailView>());
        ((GameDetailViewModel)main.CurrentPage).GoBackCommand.Execute(null);
        Assert.IsType<GamesViewModel>(main.CurrentPage);

        ((GamesViewModel)main.CurrentPage).OpenGameCommand.Execute(game);
        // The license request gets a 403, so the install sends the user to the login page instead.
        await ((GameDetailViewModel)main.CurrentPage).InstallUEditor2Command.ExecuteAsync(null);

        Assert.IsType<LoginViewModel>(main.CurrentPage);
        Assert.Empty(Directory.GetFiles(Path.Combine(game.ContentFolderPath!, "Paks")));
        // No build is downloaded and no pak is written when the user is not signed in.
        Assert.DoesNotContain(_store.Requests, r => r.Contains("/game-builds/"));
    }

    [AvaloniaTheory]
    [InlineData("1.0.0", false)]
    [InlineData("1.1.0", true)]
    public async Task Installed_ULoader_is_outdated_only_when_the_store_has_another_version(string remote, bool outdated)
    {
        _remoteVersion = remote;
        var game = Game("480001", "ULoader.dll", "version.txt");
        SaveLibrary(game);
        // The local version is fixed at 1.0.0, so the result depends only on the remote version.
        File.WriteAllText(Path.Combine(game.Win64FolderPath!, "version.txt"), "1.0.0");
        var page = new GameDetailViewModel(game);

        await Until(() => page.ULoaderRemoteVersion == remote);

        Assert.True(page.HasULoaderInstalled);
        Assert.False(page.ShowULoaderBanner);
        Assert.Equal("1.0.0", page.ULoaderLocalVersion);
        Assert.Equal(outdated, page.IsULoaderOutdated);
    }

    [AvaloniaFact]
    public async Task Tracked_files_without_version_txt_mean_ULoader_is_not_installed()
    {
        var game = Game("480001", "ULoader.dll", "version.txt");
        SaveLibrary(game);
        // ULoader.dll exists but version.txt does not. The page then treats ULoader as not
        // installed and clears the tracked list in the saved library.
        File.WriteAllText(Path.Combine(game.Win64FolderPath!, "ULoader.dll"), "x");
        var page = new GameDetailViewModel(game);

        await Until(() => page.ShowULoaderBanner);

        Assert.False(page.HasULoaderInstalled);
        Assert.Empty(Library().Single().ULoaderInstalledFiles);
    }

    [AvaloniaFact]
    public async Task Bad_values_in_uloader_ini_keep_the_defaults()
    {
        var game = Game();
        SaveLibrary(game);
        // The bad values are "soon", "2.5" and "yes", plus a line with no "=". The upper-case key
        // with spaces around "=" and "TRUE" are still accepted.
        File.WriteAllText(Path.Combine(game.Win64FolderPath!, "uloader.ini"),
            "[Scan]\nscan_timeout_seconds=soon\nscan_max_retries=2.5\nnot a setting\nSCAN_RETRY_DELAY_SECONDS = 7\n[Game]\ndeveloper_console=yes\nload_logic_mods=TRUE\n");
        var page = new GameDetailViewModel(game);

        await Until(() => page.ScanRetryDelaySeconds == 7);

        Assert.Equal(60, page.ScanTimeoutSeconds);
        Assert.Equal(3, page.ScanMaxRetries);
        Assert.Equal(7, page.ScanRetryDelaySeconds);
        Assert.False(page.DeveloperConsoleEnabled);
        Assert.True(page.LoadLogicMods);
    }
}
