using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FluentAvalonia.UI.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using ULauncher.Models;
using ULauncher.Services;

namespace ULauncher.ViewModels;

public partial class MainWindowViewModel : ViewModelBase
{
    private readonly UpdateService _updateService;

    [ObservableProperty]
    private object _currentPage;

    [ObservableProperty]
    private object _selectedItem;

    [ObservableProperty]
    private bool _isPaneOpen = true;

    [ObservableProperty]
    private bool _isLoggedIn;

    // Update properties
    [ObservableProperty]
    private bool _isUpdateAvailable;

    [ObservableProperty]
    private bool _isCheckingForUpdates;

    [ObservableProperty]
    private bool _isDownloadingUpdate;

    [ObservableProperty]
    private int _downloadProgress;

    [ObservableProperty]
    private string _updateVersion;

    [ObservableProperty]
    private string _currentVersion;

    [ObservableProperty]
    private bool _isUpdateRequired;

    [ObservableProperty]
    private string _updateStatusMessage;

    [ObservableProperty]
    private bool _isLoginOverlayVisible;

    /// <summary>
    /// Items[0] must stay Games, since several handlers select it by index. Each ModelType needs a
    /// public parameterless constructor for Activator.
    /// </summary>
    public ObservableCollection<ListItemTemplate> Items { get; } = new()
    {
        new ListItemTemplate(typeof(GamesViewModel), "Games", Icon.XboxController),
        new ListItemTemplate(typeof(InstallViewModel), "Add Game", Icon.AppFolder),
        new ListItemTemplate(typeof(TweaksViewModel), "Tweaks", Icon.Wrench),
    };

    public MainWindowViewModel()
    {
        _updateService = new UpdateService();
        // The fallback is shown when the update service reports no version.
        CurrentVersion = _updateService.CurrentVersion ?? "Development";

        // Subscribe to auth state changes
        AuthService.Instance.AuthStateChanged += OnAuthStateChanged;

        // Initialize auth asynchronously at startup
        InitializeAuthAsync();

        // Start background update check (non-blocking)
        _ = CheckForUpdatesAsync();
    }

    private async Task CheckForUpdatesAsync()
    {
        // Skip update check in development mode
        if (!_updateService.IsInstalled)
        {
            return;
        }

        IsCheckingForUpdates = true;
        try
        {
            var updateAvailable = await _updateService.CheckForUpdatesAsync();
            IsUpdateAvailable = updateAvailable;

            if (updateAvailable && _updateService.PendingUpdate != null)
            {
                UpdateVersion = _updateService.PendingUpdate.TargetFullRelease.Version.ToString();
                // Every available update is treated as required. The null clears a failure message
                // left by an earlier attempt.
                IsUpdateRequired = true;
                UpdateStatusMessage = null;
            }
        }
        catch (Exception ex)
        {
            // Log error silently, don't annoy the user with update check failures
            System.Console.WriteLine($"Update check failed: {ex.Message}");
        }
        finally
        {
            IsCheckingForUpdates = false;
        }
    }

    [RelayCommand]
    private async Task DownloadAndApplyUpdateAsync()
    {
        if (!IsUpdateAvailable)
            return;

        IsDownloadingUpdate = true;
        DownloadProgress = 0;
        UpdateStatusMessage = "Downloading update...";

        try
        {
            await _updateService.DownloadUpdateAsync(progress =>
            {
                DownloadProgress = progress;
                UpdateStatusMessage = $"Downloading update... {progress}%";
            });

            UpdateStatusMessage = "Applying update and restarting...";

            // This will restart the application
            _updateService.ApplyUpdateAndRestart(null);
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Update failed: {ex.Message}");
            UpdateStatusMessage = $"Update failed: {ex.Message}. Please try again.";
            // Reset only on failure so the command can run again. On success the flag stays set
            // while the app restarts.
            IsDownloadingUpdate = false;
        }
    }

    /// <summary>
    /// Both paths call UpdateAuthState, so the first page still opens when initialization fails.
    /// Exceptions are caught here because async void would otherwise crash the app.
    /// </summary>
    private async void InitializeAuthAsync()
    {
        try
        {
            await AuthService.Instance.InitializeAsync();
            UpdateAuthState();
        }
        catch (Exception ex)
        {
            // If initialization fails, treat user as not logged in
            System.Console.WriteLine($"Auth initialization failed: {ex.Message}");
            UpdateAuthState();
        }
    }

    private void OnAuthStateChanged(object sender, EventArgs e)
    {
        UpdateAuthState();
    }

    private void UpdateAuthState()
    {
        IsLoggedIn = AuthService.Instance.IsLoggedIn;

        // If currently on login page
        if (CurrentPage is LoginViewModel)
        {
            if (IsLoggedIn)
            {
                // Successfully logged in, go to first menu item
                SelectedItem = Items[0];
            }
            IsLoginOverlayVisible = false;
            return;
        }

        // Show overlay if not logged in
        IsLoginOverlayVisible = !IsLoggedIn;

        // On first launch, go to the first menu item
        if (CurrentPage == null)
        {
            SelectedItem = Items[0];
        }
    }

    [RelayCommand]
    private void NavigateToLogin()
    {
        ShowLoginPage();
        IsLoginOverlayVisible = false;
    }

    private void ShowLoginPage()
    {
        // Clear selection to indicate we're on login page
        SelectedItem = null;
        var loginViewModel = new LoginViewModel();
        loginViewModel.LoginSuccessful += OnLoginSuccessful;
        loginViewModel.NavigateBackRequested += OnLoginNavigateBack;
        CurrentPage = loginViewModel;
    }

    private void OnLoginSuccessful(object sender, EventArgs e)
    {
        // Unsubscribe from events to prevent memory leaks
        if (sender is LoginViewModel loginVM)
        {
            loginVM.LoginSuccessful -= OnLoginSuccessful;
            loginVM.NavigateBackRequested -= OnLoginNavigateBack;
        }

        // Navigate to first page (Games)
        UpdateAuthState();
    }

    private void OnLoginNavigateBack(object sender, EventArgs e)
    {
        // Unsubscribe from events to prevent memory leaks
        if (sender is LoginViewModel loginVM)
        {
            loginVM.LoginSuccessful -= OnLoginSuccessful;
            loginVM.NavigateBackRequested -= OnLoginNavigateBack;
        }

        // Navigate to Settings page
        var settingsVM = new SettingsViewModel();
        settingsVM.SignInRequested += OnSignInRequested;
        CurrentPage = settingsVM;
    }

    private void OnSignInRequested(object sender, EventArgs e)
    {
        // Unsubscribe from settings event
        if (sender is SettingsViewModel settingsVM)
        {
            settingsVM.SignInRequested -= OnSignInRequested;
        }

        ShowLoginPage();
    }

    private object CreateViewModel(Type modelType)
    {
        // Tweaks gets no subscriptions; only Games and Install raise navigation events.
        var viewModel = Activator.CreateInstance(modelType);

        // Subscribe to navigation events
        if (viewModel is GamesViewModel gamesVM)
        {
            gamesVM.NavigateToGameDetailRequested += OnNavigateToGameDetail;
        }
        else if (viewModel is InstallViewModel installVM)
        {
            installVM.NavigateToGamesRequested += OnNavigateToGames;
        }

        return viewModel;
    }

    private void OnNavigateToGameDetail(object sender, ManagedGame game)
    {
        var gameDetailVM = new GameDetailViewModel(game);
        gameDetailVM.NavigateBackRequested += OnNavigateBackToGames;
        // A deletion returns the same way as Back.
        gameDetailVM.GameDeletedRequested += OnNavigateBackToGames;
        gameDetailVM.NavigateToSignInRequested += OnGameDetailSignInRequested;
        CurrentPage = gameDetailVM;
    }

    private void OnNavigateToGames(object sender, EventArgs e)
    {
        // Find the Games menu item and select it
        SelectedItem = Items[0]; // Games is the first item
    }

    private void OnNavigateBackToGames(object sender, EventArgs e)
    {
        // Unsubscribe from game detail events to prevent memory leaks
        if (sender is GameDetailViewModel gameDetailVM)
        {
            // Cleanup runs before unsubscribing, while the page is still wired up.
            gameDetailVM.Cleanup();
            gameDetailVM.NavigateBackRequested -= OnNavigateBackToGames;
            gameDetailVM.GameDeletedRequested -= OnNavigateBackToGames;
            gameDetailVM.NavigateToSignInRequested -= OnGameDetailSignInRequested;
        }

        // Create a new GamesViewModel with refreshed data
        var gamesVM = new GamesViewModel();
        gamesVM.NavigateToGameDetailRequested += OnNavigateToGameDetail;
        CurrentPage = gamesVM;
    }

    private void OnGameDetailSignInRequested(object sender, EventArgs e)
    {
        // Unsubscribe from game detail events
        if (sender is GameDetailViewModel gameDetailVM)
        {
            gameDetailVM.Cleanup();
            gameDetailVM.NavigateBackRequested -= OnNavigateBackToGames;
            gameDetailVM.GameDeletedRequested -= OnNavigateBackToGames;
            gameDetailVM.NavigateToSignInRequested -= OnGameDetailSignInRequested;
        }

        ShowLoginPage();
    }

    public void TriggerPane()
    {
        IsPaneOpen = !IsPaneOpen;
    }

    // A page left behind stops its work (Tweaks polls the loader until disposed).
    partial void OnCurrentPageChanged(object? oldValue, object newValue) => (oldValue as IDisposable)?.Dispose();

    partial void OnSelectedItemChanged(object value)
    {
        if (value is ListItemTemplate item)
        {
            CurrentPage = CreateViewModel(item.ModelType);
        }
        else if (value is NavigationViewItem)
        {
            // Check if this is the Settings item (footer menu item)
            // We can identify it by being a NavigationViewItem (from footer) rather than ListItemTemplate
            var settingsVM = new SettingsViewModel();
            settingsVM.SignInRequested += OnSignInRequested;
            CurrentPage = settingsVM;
        }
    }

    [RelayCommand]
    private void DismissLoginNotification()
    {
        IsLoginOverlayVisible = false;
    }

    // The command line (App): a .urun file holds the AppId of a game of the library; launched as Play does.
    public bool RunUrunFile(string[] args)
    {
        // The extension match ignores case, so "GAME.URUN" counts. File.Exists returns false for a
        // null path, so a missing argument or file falls through to the library lookup and ends in
        // the warning.
        string? urun = args.FirstOrDefault(a => a.EndsWith(".urun", StringComparison.OrdinalIgnoreCase));
        string appId = File.Exists(urun) ? File.ReadAllText(urun).Trim() : "";
        string library = Path.Combine(ULauncher.Extensions.Config.AppDataFolder, "managed_games.json");
        var game = File.Exists(library) ? System.Text.Json.JsonSerializer.Deserialize<List<ManagedGame>>(File.ReadAllText(library))?.FirstOrDefault(g => g.AppId == appId) : null;
        if (game == null)
        {
            FileLoggerService.LogWarning($"{urun}: no game of the library has the AppId '{appId}'.");
            return false;
        }
        // Returns true once a matching game is found and the launch command has been executed.
        new GamesViewModel().LaunchGameCommand.Execute(game);
        return true;
    }

    // install://<steam app id> adds that Steam game to the library.
    public Task<bool> RunProtocol(string[] args) =>
        ULauncher.Utils.CommandLineInstallHandler.TryInstallAppByIdAsync(args.First(a => a.StartsWith("install://"))["install://".Length..].Trim('/'), this);

    // updateaction:// runs the update, as the Update Required overlay's Update Now does.
    public async Task RunUpdateProtocol(string[] args)
    {
        // The check must come first: it sets IsUpdateAvailable, and the download step returns at
        // once while that flag is false. An uninstalled build never sets it, so nothing is
        // downloaded.
        await CheckForUpdatesAsync();
        await DownloadAndApplyUpdateAsync();
    }

    // solsania://<address> opens https://<address>.
    public void OpenCreatorStudioLink(string[] args)
    {
        string target = "https://" + args.First(a => a.StartsWith("solsania://"))["solsania://".Length..];
        try
        {
            // UseShellExecute is needed so the URL opens in the default handler rather than being
            // run as an executable. Failures are logged, not thrown.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(target) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            FileLoggerService.LogError($"Could not open {target}", ex);
        }
    }
}


public class ListItemTemplate
{
    public ListItemTemplate(Type type, string label, Icon icon)
    {
        ModelType = type;
        Label = label;
        IconSymbol = icon;
    }

    public string Label { get; }
    public Type ModelType { get; }
    public Icon IconSymbol { get; }
}
