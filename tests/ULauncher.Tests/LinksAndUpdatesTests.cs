using System.IO.Pipes;
using Avalonia.Headless.XUnit;
using ULauncher.Models;
using ULauncher.Services;
using ULauncher.ViewModels;
using static ULauncher.Tests.GameLibraryTests;

namespace ULauncher.Tests;

[Collection("Process state")]
public class LinksAndUpdatesTests
{
    /// <summary>
    /// The install folder that the fake manifest gives app 480002; tests compare a game's FilePath
    /// with it.
    /// </summary>
    private static readonly string Ironroot = Path.Combine(FakeSteamLibrary.Common, "Ironroot");

    private static FakeSteamLibrary SteamWithIronroot()
    {
        // The display name differs from the folder name, so tests can tell which source each field
        // of the added game came from.
        var steam = new FakeSteamLibrary().Manifest("480002", "Ironroot Expedition", "Ironroot");
        FakeSteamLibrary.UnrealGame(Ironroot, "Ironroot");
        return steam;
    }

    private static async Task<ManagedGame> GameShown(MainWindowViewModel main)
    {
        // Waits until the current page is a loaded Games page with at least one game; a page that
        // never fills fails after 15 s.
        await Until(() => main.CurrentPage is GamesViewModel { IsLoading: false, Games.Count: > 0 });
        return Assert.Single(((GamesViewModel)main.CurrentPage).Games);
    }

    [AvaloniaFact]
    public async Task An_install_link_adds_its_steam_game_to_the_library_and_shows_games()
    {
        using var steam = SteamWithIronroot();
        var main = new MainWindowViewModel();

        // RunProtocol returns true when the link added a game.
        Assert.True(await main.RunProtocol(["install://480002/"]));
        var game = await GameShown(main);
        Assert.Equal(("480002", "Ironroot Expedition", Ironroot), (game.AppId, game.Name, game.FilePath));
    }

    [AvaloniaFact]
    public async Task The_install_line_sent_to_ULauncher_Pipe_adds_its_steam_game()
    {
        using var steam = SteamWithIronroot();
        var main = new MainWindowViewModel();
        // Starts the app's command pipe server for this view model before the client connects.
        App.ServeCommandPipe(main);

        // Disposing the writer and client flushes the single line and closes the pipe before the
        // test waits for the game.
        await using (var client = new NamedPipeClientStream(".", "ULauncher_Pipe", PipeDirection.Out))
        {
            // Fails after 5000 ms if no server is listening on the pipe.
            await client.ConnectAsync(5000);
            await using var writer = new StreamWriter(client);
            await writer.WriteLineAsync("install 480002");
        }
        Assert.Equal("480002", (await GameShown(main)).AppId);
    }

    [AvaloniaTheory]
    [InlineData("install://480009", "Steam game 480009 was not found in your Steam libraries.")]
    [InlineData("install://Ironroot", "'Ironroot' is not a Steam app id.")]
    public async Task An_install_link_to_no_game_of_the_steam_libraries_adds_nothing_and_says_why(string link, string message)
    {
        using var steam = SteamWithIronroot();
        var main = new MainWindowViewModel();

        // An unknown id and a non-numeric id both return false, stay on the Install page with a
        // reason, and write no library file.
        Assert.False(await main.RunProtocol([link]));
        Assert.Equal(message, Assert.IsType<InstallViewModel>(main.CurrentPage).StatusMessage);
        Assert.False(File.Exists(FakeSteamLibrary.LibraryFile));
    }

    [AvaloniaTheory]
    [InlineData("480002", true)]
    [InlineData("480009", false)]
    public async Task A_urun_file_launches_the_library_game_it_names(string appId, bool launched)
    {
        using var steam = SteamWithIronroot();
        WriteLibrary(new ManagedGame
        {
            AppId = "480002", Name = "Ironroot Expedition", FilePath = Ironroot,
            Win64ExecutablePath = Path.Combine(Ironroot, "Ironroot", "Binaries", "Win64", "Ironroot.exe")
        });
        string urun = Path.Combine(FakeSteamLibrary.Root, "game.urun");
        // The .urun file holds only the app id and a newline.
        File.WriteAllText(urun, appId + "\n");

        // RunUrunFile reports whether it launched; 480009 is absent from the library, so it
        // returns false.
        Assert.Equal(launched, new MainWindowViewModel().RunUrunFile([urun]));
        if (launched)
            await Until(() => File.Exists(Path.Combine(Ironroot, "ran")));
        // In the failing case this is checked at once, with no launch expected and no "ran" file.
        Assert.Equal(launched, File.Exists(Path.Combine(Ironroot, "ran")));
    }

    // The releases list: a fetch always finishes, and tells whether the latest release is the beta one.
    [Fact]
    public async Task The_releases_fetch_finishes_on_any_list_and_compares_the_latest_release_with_the_beta()
    {
        const string beta = """{"version":"1.0.0-b","identifier":"ULauncher","url":"beta.nupkg","file_size":1,"channel":"beta"}""";
        const string stable = """{"version":"1.0.0","identifier":"ULauncher","url":"stable.nupkg","file_size":1,"channel":"stable"}""";
        // The server's callback captures this variable, so each loop pass changes what the next
        // fetch receives.
        string releases = "[]";
        using var server = new Loopback(_ => (200, Loopback.Text(releases)));
        // Saved so the finally block can restore the server setting for the tests that follow.
        string? setting = Environment.GetEnvironmentVariable(RemoteServer.SettingName);
        Environment.SetEnvironmentVariable(RemoteServer.SettingName, server.Url);
        try
        {
            // Three cases: an empty list, where only completion is checked; a list holding only
            // the beta; and stable followed by beta.
            foreach (var (list, latestIsBeta) in new[] { ("[]", (bool?)null), ($"[{beta}]", true), ($"[{stable},{beta}]", false) })
            {
                releases = list;
                // The handler is added before the check starts so a fast finish is not missed, and
                // removed afterwards so a later pass cannot complete this source.
                var finished = new TaskCompletionSource();
                EventHandler done = (_, _) => finished.TrySetResult();
                Actions.FetchFinished += done;
                Actions.CheckForUpdates(force: true);
                await finished.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Actions.FetchFinished -= done;
                Assert.False(Actions.NowFetchingReleases);
                if (latestIsBeta != null)
                    Assert.Equal(!latestIsBeta, Actions.IsLatestBetaVersion);
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable(RemoteServer.SettingName, setting);
        }
    }

    [AvaloniaFact]
    public async Task A_build_not_installed_by_velopack_checks_for_updates_in_development_mode()
    {
        var settings = new SettingsViewModel();
        await settings.CheckForUpdatesCommand.ExecuteAsync(null);
        Assert.Equal(("Running in development mode", false), (settings.UpdateStatusMessage, settings.IsUpdateAvailable));

        var main = new MainWindowViewModel();
        await main.RunUpdateProtocol(["updateaction://"]);
        // In this mode an update link neither demands an update nor starts a download.
        Assert.False(main.IsUpdateRequired || main.IsDownloadingUpdate);
    }
}
