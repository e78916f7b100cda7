/*
 * Drives the Games page headlessly against a fake Steam library. Each test writes the library JSON
 * file, builds a GamesViewModel (alone or inside a window with its view) and waits for its load to
 * finish. It then acts through clicks or commands and checks the view model's games, its status
 * message and the files on disk. Until and WriteLibrary are public static so other test classes
 * can import them, and Until polls because loading ends on its own time rather than at an awaited
 * point. The shared collection keeps these tests from running alongside others that change the
 * same library file and environment.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ULauncher.Models;
using ULauncher.ViewModels;
using ULauncher.Views;

namespace ULauncher.Tests;

[Collection("Process state")]
public class GameLibraryTests
{
    /// <summary>
    /// Polls every 20 ms and fails the test once 15000 ms pass without the condition holding; a
    /// condition already true returns with no delay.
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 20)
        {
            Assert.True(waited < 15000, "timed out");
            await Task.Delay(20);
        }
    }

    /// <summary>
    /// Overwrites the shared library file with the games serialized as a JSON array; called with no
    /// games it writes an empty array.
    /// </summary>
    public static void WriteLibrary(params ManagedGame[] games) =>
        File.WriteAllText(FakeSteamLibrary.LibraryFile, JsonSerializer.Serialize(games));

    /// <summary>
    /// Builds a library entry whose executable follows folder/name/Binaries/Win64/name.exe, so
    /// "Gone" under Common points to Common/Gone/Gone/Binaries/Win64/Gone.exe.
    /// </summary>
    private static ManagedGame Game(string appId, string name, string folder) => new()
    {
        AppId = appId, Name = name, FilePath = folder,
        Win64ExecutablePath = Path.Combine(folder, name, "Binaries", "Win64", name + ".exe")
    };

    private static void Click(Window window, Control control)
    {
        // Maps a point 4,4 inside the control into window coordinates so the press lands on the
        // control itself; the ! fails at once if the control is not in the window.
        var point = control.TranslatePoint(new Point(4, 4), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        // Runs the queued UI work so the click's effects are in place before the next assertion.
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public async Task Games_page_lists_the_library_its_card_opens_the_game_play_runs_it_and_refresh_reloads()
    {
        using var steam = new FakeSteamLibrary();
        steam.Supported.Add("480001");
        string folder = FakeSteamLibrary.UnrealGame(Path.Combine(FakeSteamLibrary.Common, "LumenHarbor"), "LumenHarbor");
        WriteLibrary(Game("480001", "LumenHarbor", folder));

        var games = new GamesViewModel();
        var window = new Window { Content = new GamesView { DataContext = games } };
        window.Show();
        ManagedGame? opened = null;
        games.NavigateToGameDetailRequested += (_, game) => opened = game;
        // Constructing the view model starts the load, so the list is read only after IsLoading
        // turns false.
        await Until(() => !games.IsLoading);
        Dispatcher.UIThread.RunJobs();

        var game = Assert.Single(games.Games);
        Assert.True(game.IsSupported);
        var buttons = window.GetVisualDescendants().OfType<Button>().ToList();
        var card = buttons.Single(b => b.Classes.Contains("HoverLift"));
        // Neither button has a name: the play button is found by its tooltip text and the card by
        // its style class.
        var play = buttons.Single(b => ToolTip.GetTip(b) is "Launch Game");

        Click(window, play);
        await Until(() => File.Exists(Path.Combine(folder, "ran")));
        // The play button sits inside the card, and pressing it must not also count as opening the
        // game.
        Assert.Null(opened);
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "Launching LumenHarbor...");

        Click(window, card);
        Assert.Same(game, opened);

        // Adds a second game to the file and then presses Refresh, which is found by its label
        // text.
        WriteLibrary(game, Game("480002", "Ironroot", FakeSteamLibrary.UnrealGame(Path.Combine(FakeSteamLibrary.Common, "Ironroot"), "Ironroot")));
        Click(window, buttons.Single(b => b.Content is StackPanel p && p.Children.OfType<TextBlock>().Any(t => t.Text == "Refresh")));
        await Until(() => !games.IsLoading && games.Games.Count == 2);
        // Only 480001 was added to the fake library's supported set, so the new game reports
        // unsupported.
        Assert.Equal([true, false], games.Games.Select(g => g.IsSupported));
        window.Close();
    }

    [AvaloniaFact]
    public async Task An_empty_library_says_so_and_a_missing_executable_is_not_launched()
    {
        using var steam = new FakeSteamLibrary();
        var games = new GamesViewModel();
        await Until(() => !games.IsLoading);
        Assert.False(games.HasGames);
        Assert.Equal("No games in your library yet.", games.StatusMessage);

        // The folder was never created, so the computed executable does not exist.
        games.LaunchGameCommand.Execute(Game("480001", "Gone", Path.Combine(FakeSteamLibrary.Common, "Gone")));
        Assert.Equal("Game executable not found.", games.StatusMessage);
    }

    [AvaloniaFact]
    public async Task An_unreadable_library_is_an_error_and_delete_keeps_the_file()
    {
        using var steam = new FakeSteamLibrary();
        WriteLibrary(Game("480001", "LumenHarbor", Path.Combine(FakeSteamLibrary.Common, "LumenHarbor")));
        var games = new GamesViewModel();
        await Until(() => !games.IsLoading);
        // A JSON array cut off in the middle of a property, which cannot be deserialized.
        const string truncated = "[{\"AppId\":\"480001\",\"Na";
        File.WriteAllText(FakeSteamLibrary.LibraryFile, truncated);

        await games.DeleteGameCommand.ExecuteAsync(games.Games.Single());
        Assert.StartsWith("Error removing game:", games.StatusMessage);
        // Removal failed while reading the file, and the file is left exactly as written.
        Assert.Equal(truncated, File.ReadAllText(FakeSteamLibrary.LibraryFile));

        await games.LoadGamesCommand.ExecuteAsync(null);
        Assert.StartsWith("Error loading games:", games.StatusMessage);
    }
}
