using System.Linq;
using System.Threading.Tasks;
using ULauncher.ViewModels;

namespace ULauncher.Utils;

/// <summary>
///     Adds a Steam game to the library by its app id, for install:// links and the pipe's "install &lt;id&gt;".
/// </summary>
public static class CommandLineInstallHandler
{
    /// <summary>
    ///     On the main window's Add Game page: finds the game as Scan for Games does and adds it as Add to Library
    ///     does (which then shows Games). False, with the page saying why, when it is not added.
    /// </summary>
    public static async Task<bool> TryInstallAppByIdAsync(string appId, MainWindowViewModel main)
    {
        main.SelectedItem = main.Items[1];
        var install = (InstallViewModel)main.CurrentPage;
        while (install.IsLoading) // the page's first load, from the last scan's cache or a scan
            await Task.Delay(50);

        if (appId.Length == 0 || !appId.All(char.IsAsciiDigit))
        {
            install.StatusMessage = $"'{appId}' is not a Steam app id.";
            return false;
        }

        var game = install.DiscoveredGames.FirstOrDefault(g => g.AppId == appId);
        if (game == null)
        {
            await install.ScanForGamesCommand.ExecuteAsync(null);
            game = install.DiscoveredGames.FirstOrDefault(g => g.AppId == appId);
        }
        if (game == null)
        {
            install.StatusMessage = $"Steam game {appId} was not found in your Steam libraries.";
            return false;
        }

        install.SelectedGame = game;
        await install.InstallGameCommand.ExecuteAsync(null);
        return main.CurrentPage is GamesViewModel;
    }
}
