/*
 * Keeps the launcher's game library: entries are read from a JSON file in the user's application
 * data folder, each is checked against a remote API, and the results are shown in Games. The
 * constructor starts loading without waiting for it. LoadGamesAsync clears and refills Games and
 * updates IsLoading, HasGames and StatusMessage as it goes. Deleting reads the file again, drops
 * matching entries, writes the whole list back, and only then updates Games. Opening a game only
 * raises an event for another component to handle.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ULauncher.Models;
using ULauncher.Services;

namespace ULauncher.ViewModels;

public partial class GamesViewModel : ViewModelBase
{
    /// <summary>
    /// One client is shared by all instances, and the static constructor adds its User-Agent header
    /// exactly once.
    /// </summary>
    private static readonly HttpClient HttpClient = new();
    /// <summary>
    /// This is a computed property, so the address passes through RemoteServer.Rebase each time a
    /// URL is built.
    /// </summary>
    private static string ApiBaseUrl => RemoteServer.Rebase("https://api.gamecatalog.example/api/v1");
    private static readonly string ManagedGamesPath;

    [ObservableProperty]
    private ObservableCollection<ManagedGame> _games = new();

    [ObservableProperty]
    private ManagedGame? _selectedGame;

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private bool _hasGames;

    [ObservableProperty]
    private string _statusMessage = "Loading games...";

    public event EventHandler<ManagedGame>? NavigateToGameDetailRequested;

    static GamesViewModel()
    {
        ManagedGamesPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "UHub", "managed_games.json");

        HttpClient.DefaultRequestHeaders.Add("User-Agent", "USuite-Launcher/1.0");
    }

    public GamesViewModel()
    {
        // The task is discarded, so the instance exists before loading ends. LoadGamesAsync
        // reports its own failures through StatusMessage.
        _ = LoadGamesAsync();
    }

    [RelayCommand]
    private async Task LoadGamesAsync()
    {
        IsLoading = true;
        StatusMessage = "Loading your game library...";
        // Games is cleared before the try block, so after a failed load the list stays empty while
        // StatusMessage shows the error.
        Games.Clear();

        try
        {
            var managedGames = await LoadManagedGamesAsync();
            
            // Each support check is awaited before its game is added. Games therefore fill in one
            // at a time, and a slow API delays every later entry.
            foreach (var game in managedGames)
            {
                // Check if supported
                game.IsSupported = await CheckGameSupportedAsync(game.AppId);
                Games.Add(game);
            }

            HasGames = Games.Count > 0;
            StatusMessage = HasGames ? "Library loaded successfully." : "No games in your library yet.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error loading games: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    /// <summary>
    /// Any success status counts as supported. A failure status or a thrown exception counts as
    /// unsupported, so an unreachable server marks each game unsupported instead of failing the
    /// load.
    /// </summary>
    private async Task<bool> CheckGameSupportedAsync(string steamAppId)
    {
        try
        {
            var url = $"{ApiBaseUrl}/games/steam/{steamAppId}";
            var response = await HttpClient.GetAsync(url);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }

    [RelayCommand]
    private void OpenGame(ManagedGame? game)
    {
        if (game == null) return;
        // With no handler attached, nothing happens.
        NavigateToGameDetailRequested?.Invoke(this, game);
    }

    [RelayCommand]
    private async Task DeleteGameAsync(ManagedGame? game)
    {
        if (game == null) return;

        try
        {
            // Matching uses the stored file, by path and ignoring case, so "C:\Games\X.exe" and
            // "c:\games\x.exe" are both removed.
            var managedGames = await LoadManagedGamesAsync();
            managedGames.RemoveAll(g => g.FilePath.Equals(game.FilePath, StringComparison.OrdinalIgnoreCase));
            await SaveManagedGamesAsync(managedGames);

            // Games changes only after the save succeeds, so a failed write leaves the file and
            // the list as they were.
            Games.Remove(game);
            HasGames = Games.Count > 0;
            StatusMessage = $"Removed {game.Name} from library.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error removing game: {ex.Message}";
        }
    }

    [RelayCommand]
    private void LaunchGame(ManagedGame? game)
    {
        if (game?.Win64ExecutablePath == null)
        {
            StatusMessage = "Game executable not found.";
            return;
        }

        if (!File.Exists(game.Win64ExecutablePath))
        {
            StatusMessage = "Game executable not found.";
            return;
        }

        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = game.Win64ExecutablePath,
                WorkingDirectory = Path.GetDirectoryName(game.Win64ExecutablePath),
                UseShellExecute = true
            };
            Process.Start(startInfo);
            // This only means the process was started, not that the game is still running.
            StatusMessage = $"Launching {game.Name}...";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error launching game: {ex.Message}";
        }
    }

    private async Task<List<ManagedGame>> LoadManagedGamesAsync()
    {
        try
        {
            var directory = Path.GetDirectoryName(ManagedGamesPath);
            // The folder is created even on a read, so a first run leaves an empty folder but no
            // file.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            if (!File.Exists(ManagedGamesPath))
            {
                return new List<ManagedGame>();
            }

            var json = await File.ReadAllTextAsync(ManagedGamesPath);
            // A JSON null literal deserializes to null, which becomes an empty list.
            return JsonSerializer.Deserialize<List<ManagedGame>>(json) ?? new List<ManagedGame>();
        }
        catch
        {
            throw; // an unreadable library is an error, not an empty one: saving over it would lose every game
        }
    }

    private async Task SaveManagedGamesAsync(List<ManagedGame> games)
    {
        try
        {
            var directory = Path.GetDirectoryName(ManagedGamesPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var options = new JsonSerializerOptions { WriteIndented = true };
            var json = JsonSerializer.Serialize(games, options);
            // This replaces the whole file with the given list.
            await File.WriteAllTextAsync(ManagedGamesPath, json);
        }
        catch
        {
            throw;
        }
    }
}
