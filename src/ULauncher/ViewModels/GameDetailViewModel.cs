/*
 * Backs a game detail screen that installs, checks and removes two add-ons for one game and edits
 * one add-on's ini settings file. ULoader goes into the game's Win64 folder and UEditor2 into
 * Content/Paks. Each install downloads a zip to the temp folder, extracts it, writes a
 * version.txt, records the relative paths in Game and persists them to managed_games.json by
 * loading, changing and rewriting the whole list. Construction loads the icon, subscribes to
 * AuthService and runs InitializeAsync; Cleanup must undo the subscription. Settings properties
 * start a one-second debounced save that rewrites the whole ini, and _isLoadingSettings suppresses
 * that save while values are loaded or reset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ULauncher.Models;
using ULauncher.Services;

namespace ULauncher.ViewModels;

public partial class GameDetailViewModel : ViewModelBase
{
    /// <summary>
    /// One client serves every request in the class, so the header added in the static constructor
    /// goes on each call; per-user tokens are set on each request message instead.
    /// </summary>
    private static readonly HttpClient HttpClient = new();
    /// <summary>
    /// These URLs are properties rather than fields, so each access calls RemoteServer.Rebase again
    /// and uses whatever it returns at that moment.
    /// </summary>
    private static string ApiBaseUrl => RemoteServer.Rebase("https://api.vendor.example/api/v1");
    private static string StoreUrl => RemoteServer.Rebase("https://store.vendor.example");
    private static string ULoaderDownloadUrl => RemoteServer.Rebase("https://store.vendor.example/suite/uloader/ULoader.zip");
    private static string ULoaderVersionUrl => RemoteServer.Rebase("https://store.vendor.example/suite/uloader/version.txt");
    private static string GameBuildsBaseUrl => RemoteServer.Rebase("https://store.vendor.example/game-builds");
    /// <summary>
    /// The library file under the roaming application data folder; SaveGameDataAsync and
    /// DeleteGameAsync read the whole list, change it and write the whole list back.
    /// </summary>
    private static readonly string ManagedGamesPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "UHub",
        "managed_games.json");

    /// <summary>
    /// A static constructor runs once before the class is first used, so the header is added to the
    /// shared client only once.
    /// </summary>
    static GameDetailViewModel()
    {
        HttpClient.DefaultRequestHeaders.Add("User-Agent", "USuite-Launcher/1.0");
    }

    /// <summary>
    /// The game being shown; its install lists and UEditor2Version are the in-memory copy that
    /// SaveGameDataAsync copies into the file record with the same AppId.
    /// </summary>
    [ObservableProperty]
    private ManagedGame _game;

    [ObservableProperty]
    private string _statusMessage = string.Empty;

    [ObservableProperty]
    private bool _isModifying;

    [ObservableProperty]
    private Bitmap? _executableIcon;

    /// <summary>
    /// True whenever ULoader counts as not installed; an installed but outdated ULoader hides the
    /// banner and sets IsULoaderOutdated instead.
    /// </summary>
    [ObservableProperty]
    private bool _showULoaderBanner;

    [ObservableProperty]
    private bool _isULoaderOutdated;

    [ObservableProperty]
    private bool _hasULoaderInstalled;

    [ObservableProperty]
    private string _uLoaderLocalVersion = string.Empty;

    [ObservableProperty]
    private string _uLoaderRemoteVersion = string.Empty;

    [ObservableProperty]
    private bool _isInstallingULoader;

    [ObservableProperty]
    private double _uLoaderInstallProgress;

    [ObservableProperty]
    private bool _isInstallingUEditor2;

    [ObservableProperty]
    private double _uEditor2InstallProgress;

    [ObservableProperty]
    private string _uEditor2InstallStatus = string.Empty;

    [ObservableProperty]
    private bool _isGameSupported;

    /// <summary>
    /// IsUEditor2Installable has no field of its own, so both inputs raise its change notification.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUEditor2Installable))]
    private bool _hasUEditor2Installed;

    [ObservableProperty]
    private bool _isUEditor2Outdated;

    [ObservableProperty]
    private string _uEditor2LocalVersion = string.Empty;

    [ObservableProperty]
    private string _uEditor2RemoteVersion = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsUEditor2Installable))]
    private bool _isPremiumUser;

    /// <summary>
    /// True only for a premium user without an install; for example, a premium user who has just
    /// finished an install gets false, because HasUEditor2Installed becomes true.
    /// </summary>
    public bool IsUEditor2Installable => IsPremiumUser && !HasUEditor2Installed;

    /// <summary>
    /// NavigateBackRequested is raised by GoBack after Cleanup, and GameDeletedRequested only after
    /// the library file was saved without the game.
    /// </summary>
    public event EventHandler? NavigateBackRequested;
    public event EventHandler? GameDeletedRequested;
    public event EventHandler? SignInRequested;
    public event EventHandler? NavigateToSignInRequested;

    /// <summary>
    /// InstallUEditor2Async raises this when there is no current user, instead of starting the
    /// install.
    /// </summary>
    public void NavigateToSignIn() => NavigateToSignInRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// True once uloader.ini has been found and read or written; LaunchGame and OnAuthStateChanged
    /// refresh the license key only when it is true.
    /// </summary>
    [ObservableProperty]
    private bool _hasULoaderSettings;

    /// <summary>
    /// The settings below are doubles, but the ini stores integers: loading parses with
    /// int.TryParse, and saving truncates with an int cast. Their starting values match the ones
    /// ResetULoaderSettingsAsync restores.
    /// </summary>
    [ObservableProperty]
    private double _fallbackPollingTimeoutSeconds = 30;

    [ObservableProperty]
    private bool _developerConsoleEnabled = true;

    [ObservableProperty]
    private bool _enableCheatManager = true;

    [ObservableProperty]
    private bool _loadLogicMods;

    [ObservableProperty]
    private bool _enableConsole;

    [ObservableProperty]
    private double _preScanDelaySeconds;

    [ObservableProperty]
    private double _scanTimeoutSeconds = 60;

    [ObservableProperty]
    private double _scanMaxRetries = 3;

    [ObservableProperty]
    private double _scanRetryDelaySeconds = 5;

    [ObservableProperty]
    private bool _isSavingSettings;

    /// <summary>
    /// While true, property changes from loading or resetting settings do not schedule an
    /// auto-save.
    /// </summary>
    private bool _isLoadingSettings = false;
    /// <summary>
    /// Holds the pending debounced save; each new change cancels it and replaces it, and
    /// ResetULoaderSettingsAsync cancels it before saving directly.
    /// </summary>
    private CancellationTokenSource? _saveDebounceCts;

    public GameDetailViewModel(ManagedGame game)
    {
        // Game is set first because LoadExecutableIcon and InitializeAsync both read it.
        // InitializeAsync is not awaited, so the constructor returns before the status checks
        // finish.
        Game = game;
        LoadExecutableIcon();
        
        // Subscribe to auth state changes to update premium status
        AuthService.Instance.AuthStateChanged += OnAuthStateChanged;
        
        // Check game status on initialization
        _ = InitializeAsync();
    }

    /// <summary>
    /// The body is wrapped in try because an exception escaping an async void handler cannot be
    /// caught by the code that raised the event; here it is written to debug output instead.
    /// </summary>
    private async void OnAuthStateChanged(object? sender, EventArgs e)
    {
        try
        {
            var authService = AuthService.Instance;
            // Logged in with a user: premium is checked again. Logged out: premium is cleared.
            // Logged in while CurrentUser is still null: nothing changes.
            if (authService.IsLoggedIn && authService.CurrentUser != null)
            {
                IsPremiumUser = await CheckPremiumStatusAsync();
                
                // If ULoader is installed, update the license key or save settings
                if (HasULoaderInstalled)
                {
                    // With an existing ini only the license_key line is rewritten. Without one,
                    // SaveULoaderSettingsAsync writes the full file from the current property
                    // values, and LoadULoaderSettingsAsync then reads it back and sets
                    // HasULoaderSettings.
                    if (HasULoaderSettings)
                    {
                        await UpdateLicenseKeyInConfigAsync();
                    }
                    else
                    {
                        // ULoader is installed but no settings file exists - create it
                        await SaveULoaderSettingsAsync();
                        await LoadULoaderSettingsAsync();
                    }
                }
            }
            else if (!authService.IsLoggedIn)
            {
                // Only the flag is cleared; the license key already written to uloader.ini stays
                // there.
                IsPremiumUser = false;
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error handling auth state change: {ex.Message}");
        }
    }

    /// <summary>
    /// The steps run one after another: CheckGameSupportedAsync also sets IsPremiumUser, and
    /// settings load last, with auto-save suppressed, so values read from the file are not written
    /// straight back.
    /// </summary>
    private async Task InitializeAsync()
    {
        await CheckGameSupportedAsync();
        await CheckULoaderStatusAsync();
        await CheckUEditor2StatusAsync();
        await LoadULoaderSettingsAsync();
    }

    /// <summary>
    /// Only on Windows, through System.Drawing: the icon is turned into a PNG in memory and then
    /// into an Avalonia Bitmap. On other systems, or on any failure, ExecutableIcon stays null.
    /// </summary>
    private void LoadExecutableIcon()
    {
        try
        {
            if (!string.IsNullOrEmpty(Game.Win64ExecutablePath) && File.Exists(Game.Win64ExecutablePath))
            {
                var exePath = Game.Win64ExecutablePath;
                if (OperatingSystem.IsWindows())
                {
                    try
                    {
                        using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(exePath))
                        {
                            if (icon != null)
                            {
                                using (var bitmap = icon.ToBitmap())
                                {
                                    using (var stream = new MemoryStream())
                                    {
                                        bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                                        // Saving leaves the stream positioned at its end, and the
                                        // Bitmap reads from the current position, so it has to be
                                        // rewound first.
                                        stream.Seek(0, SeekOrigin.Begin);
                                        ExecutableIcon = new Bitmap(stream);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // If icon extraction fails, keep default
                    }
                }
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error loading executable icon: {ex.Message}");
        }
    }

    /// <summary>
    /// Decides the ULoader state in order: no Win64 folder, or no tracked files, means not
    /// installed, even if a version.txt exists. Tracked files with no version.txt are cleared and
    /// persisted. Otherwise ULoader is installed and its version is compared with the remote one.
    /// </summary>
    private async Task CheckULoaderStatusAsync()
    {
        try
        {
            if (string.IsNullOrEmpty(Game.Win64FolderPath))
            {
                ShowULoaderBanner = true;
                HasULoaderInstalled = false;
                return;
            }

            // version.txt in the Win64 folder is the marker the install step writes; its presence,
            // together with a non-empty tracked list, is what counts as installed.
            var versionFilePath = Path.Combine(Game.Win64FolderPath, "version.txt");
            
            // If no installed files tracked, consider ULoader not installed
            if (Game.ULoaderInstalledFiles.Count == 0)
            {
                ShowULoaderBanner = true;
                IsULoaderOutdated = false;
                HasULoaderInstalled = false;
                ULoaderLocalVersion = string.Empty;
                return;
            }
            
            // If tracked files exist but version.txt is missing, files were uninstalled - update state
            if (!File.Exists(versionFilePath))
            {
                // Clear the tracked files list since they're gone
                Game.ULoaderInstalledFiles.Clear();
                // SaveGameDataAsync rethrows, so a failed save lands in the outer catch, which
                // shows the banner and marks ULoader not installed.
                await SaveGameDataAsync();
                
                ShowULoaderBanner = true;
                IsULoaderOutdated = false;
                HasULoaderInstalled = false;
                ULoaderLocalVersion = string.Empty;
                return;
            }

            // ULoader is installed - read local version
            var localVersion = (await File.ReadAllTextAsync(versionFilePath)).Trim();
            
            // Local version and installed flag are set before the network check, so they hold even
            // if the remote fetch fails.
            ULoaderLocalVersion = localVersion;
            HasULoaderInstalled = true;
            
            // Always check latest version to determine if outdated
            try
            {
                var remoteVersion = (await HttpClient.GetStringAsync(ULoaderVersionUrl)).Trim();
                ULoaderRemoteVersion = remoteVersion;
                
                // Both strings are trimmed and compared without regard to case, and any difference
                // counts as outdated, with no ordering. For example, local "1.2" with remote
                // "1.10" is outdated, and so is local "1.3" with remote "1.2".
                if (!string.Equals(localVersion, remoteVersion, StringComparison.OrdinalIgnoreCase))
                {
                    // Installed but outdated
                    ShowULoaderBanner = false;
                    IsULoaderOutdated = true;
                    return;
                }
                else
                {
                    // Installed and up-to-date
                    ShowULoaderBanner = false;
                    IsULoaderOutdated = false;
                    return;
                }
            }
            catch (Exception)
            {
                // Could not check latest version, assume up-to-date
                ShowULoaderBanner = false;
                // A failed remote fetch treats the install as current and leaves
                // ULoaderRemoteVersion at its previous value.
                IsULoaderOutdated = false;
                return;
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error checking ULoader status: {ex.Message}");
            // This catch leaves IsULoaderOutdated and ULoaderLocalVersion as they were.
            ShowULoaderBanner = true;
            HasULoaderInstalled = false;
        }
    }

    /// <summary>
    /// Progress runs from 0 to 80 during the download, then 85 after it, 90 after extraction, 95
    /// after version.txt and 100 at the end, and the finally block resets it to 0.
    /// </summary>
    [RelayCommand]
    private async Task InstallULoaderAsync()
    {
        if (string.IsNullOrEmpty(Game.Win64FolderPath))
        {
            StatusMessage = "Win64 folder not found for this game.";
            return;
        }

        IsInstallingULoader = true;
        ULoaderInstallProgress = 0;
        StatusMessage = "Downloading ULoader...";
        // The same temp path is used on every run; FileMode.Create overwrites any leftover file,
        // and the finally block deletes it.
        var tempZipPath = Path.Combine(Path.GetTempPath(), "uloader.zip");

        try
        {
            using (var response = await HttpClient.GetAsync(ULoaderDownloadUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();
                // ContentLength is -1 when the server sends no length; then the bar stays at 0
                // during the download and jumps to 85 afterwards.
                var totalBytes = response.Content.Headers.ContentLength ?? -1;

                using (var contentStream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = new FileStream(tempZipPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var buffer = new byte[8192];
                    long totalRead = 0;
                    int bytesRead;

                    while ((bytesRead = await contentStream.ReadAsync(buffer)) > 0)
                    {
                        await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead));
                        totalRead += bytesRead;

                        if (totalBytes > 0)
                        {
                            // The fraction is scaled to the first 80 percent; for example, 4 MB
                            // read of 10 MB gives 0.4 * 80 = 32.
                            ULoaderInstallProgress = (double)totalRead / totalBytes * 80;
                        }
                    }
                }
            }

            StatusMessage = $"Installing ULoader to {Game.Name}...";
            ULoaderInstallProgress = 85;

            var installedFiles = new List<string>();
            using (var archive = ZipFile.OpenRead(tempZipPath))
            {
                foreach (var entry in archive.Entries)
                {
                    // Entries with an empty Name are directory entries; directories are created on
                    // demand from each file's path instead.
                    if (string.IsNullOrEmpty(entry.Name))
                        continue;

                    // FullName is kept in the list as a relative path, so uninstall and delete
                    // combine it again with the same Win64 folder.
                    var destPath = Path.Combine(Game.Win64FolderPath, entry.FullName);
                    var destDir = Path.GetDirectoryName(destPath);
                    
                    if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }

                    // Existing files at the same path are replaced and then recorded as well, so
                    // uninstalling later deletes them too.
                    entry.ExtractToFile(destPath, overwrite: true);
                    installedFiles.Add(entry.FullName);
                }
            }

            ULoaderInstallProgress = 90;
            StatusMessage = "Saving version info...";

            // version.txt is written by this step from a separate request, not taken from the
            // archive, and is added to the list so that uninstalling it makes the status check
            // report not installed.
            var remoteVersion = await HttpClient.GetStringAsync(ULoaderVersionUrl);
            var versionFilePath = Path.Combine(Game.Win64FolderPath, "version.txt");
            await File.WriteAllTextAsync(versionFilePath, remoteVersion.Trim());
            installedFiles.Add("version.txt");

            ULoaderInstallProgress = 95;

            // Save installed files list
            Game.ULoaderInstalledFiles = installedFiles;
            // SaveGameDataAsync rethrows, so if the list cannot be saved the catch reports an
            // error even though the files are already on disk.
            await SaveGameDataAsync();

            ULoaderInstallProgress = 100;
            StatusMessage = "ULoader installed successfully!";
            // The flags are set right away, and CheckULoaderStatusAsync then rechecks them,
            // including a fresh remote fetch that fills ULoaderRemoteVersion.
            HasULoaderInstalled = true;
            ShowULoaderBanner = false;
            IsULoaderOutdated = false;
            
            // Re-check status to ensure banner is hidden and outdated status is cleared
            await CheckULoaderStatusAsync();

            // Create/update the ULoader settings file with license key
            await SaveULoaderSettingsAsync();
            
            // Reload settings to update UI
            await LoadULoaderSettingsAsync();

            // This replaces the messages SaveULoaderSettingsAsync set. Without a signed-in user,
            // GetLicenseKeyAsync returned an empty string, so the ini was written with an empty
            // license_key.
            if (AuthService.Instance.CurrentUser != null)
            {
                StatusMessage = "ULoader installed and configured successfully!";
            }
            else
            {
                StatusMessage = "ULoader installed! Sign in to automatically configure your license key.";
            }
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error installing ULoader: {ex.Message}";
        }
        finally
        {
            // The finally block runs after success and failure alike, so the temp zip never
            // outlives the command and the progress flags always reset.
            if (File.Exists(tempZipPath))
            {
                File.Delete(tempZipPath);
            }

            IsInstallingULoader = false;
            ULoaderInstallProgress = 0;
        }
    }

    /// <summary>
    /// Any success status from the game endpoint means supported, and any other status or exception
    /// means unsupported. An exception from GetAsync skips the premium refresh, leaving
    /// IsPremiumUser unchanged; CheckPremiumStatusAsync catches its own errors.
    /// </summary>
    private async Task CheckGameSupportedAsync()
    {
        try
        {
            var response = await HttpClient.GetAsync($"{ApiBaseUrl}/games/steam/{Game.AppId}");
            IsGameSupported = response.IsSuccessStatusCode;
            
            // Check premium status
            IsPremiumUser = await CheckPremiumStatusAsync();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error checking game support: {ex.Message}");
            IsGameSupported = false;
        }
    }

    /// <summary>
    /// Follows the same steps as CheckULoaderStatusAsync but in Content/Paks, without a banner, and
    /// also clears or refreshes Game.UEditor2Version and persists it.
    /// </summary>
    private async Task CheckUEditor2StatusAsync()
    {
        try
        {
            if (string.IsNullOrEmpty(Game.ContentFolderPath))
            {
                HasUEditor2Installed = false;
                return;
            }

            var paksFolder = Path.Combine(Game.ContentFolderPath, "Paks");
            var versionFilePath = Path.Combine(paksFolder, "version.txt");
            
            // If no installed files tracked, consider UEditor2 not installed
            if (Game.UEditor2InstalledFiles.Count == 0)
            {
                HasUEditor2Installed = false;
                UEditor2LocalVersion = string.Empty;
                IsUEditor2Outdated = false;
                return;
            }
            
            // If tracked files exist but version.txt is missing, files were uninstalled - update state
            if (!File.Exists(versionFilePath))
            {
                // Clear the tracked files list since they're gone
                Game.UEditor2InstalledFiles.Clear();
                // UEditor2Version is cleared along with the list, so the persisted record no
                // longer claims an install.
                Game.UEditor2Version = null;
                await SaveGameDataAsync();
                
                HasUEditor2Installed = false;
                UEditor2LocalVersion = string.Empty;
                IsUEditor2Outdated = false;
                return;
            }

            // UEditor2 is installed - read local version
            var localVersion = (await File.ReadAllTextAsync(versionFilePath)).Trim();
            
            // Local version and installed flag are set before the remote check, so they survive a
            // network failure.
            UEditor2LocalVersion = localVersion;
            HasUEditor2Installed = true;
            
            // Always check latest version to determine if outdated
            try
            {
                // The remote version is per game, keyed by AppId under the game-builds base URL.
                var remoteVersionUrl = $"{GameBuildsBaseUrl}/{Game.AppId}/version.txt";
                var remoteVersion = (await HttpClient.GetStringAsync(remoteVersionUrl)).Trim();
                UEditor2RemoteVersion = remoteVersion;
                
                // Check if outdated
                IsUEditor2Outdated = !string.Equals(localVersion, remoteVersion, StringComparison.OrdinalIgnoreCase);
                
                // Update Game.UEditor2Version
                Game.UEditor2Version = localVersion;
                await SaveGameDataAsync();
                return;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"Error checking UEditor2 remote version: {ex.Message}");
                IsUEditor2Outdated = false;
                return;
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error checking UEditor2 status: {ex.Message}");
            HasUEditor2Installed = false;
        }
    }

    /// <summary>
    /// Returns true only when the user is logged in, the access token is non-empty, the license
    /// request succeeds and the JSON has an is_premium value of true. Every other path, including a
    /// non-boolean is_premium that makes GetBoolean throw, gives false.
    /// </summary>
    private async Task<bool> CheckPremiumStatusAsync()
    {
        try
        {
            var authService = AuthService.Instance;
            if (!authService.IsLoggedIn)
            {
                return false;
            }

            var accessToken = authService.AccessToken;
            if (string.IsNullOrEmpty(accessToken))
            {
                return false;
            }

            // A new request message is built for each call, because a request message cannot be
            // sent twice; the bearer token goes on the request, not the shared client.
            var request = new HttpRequestMessage(HttpMethod.Get, $"{ApiBaseUrl}/user/license");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

            var response = await HttpClient.SendAsync(request);
            
            if (!response.IsSuccessStatusCode)
            {
                return false;
            }

            var content = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(content);
            
            if (doc.RootElement.TryGetProperty("is_premium", out var isPremium))
            {
                return isPremium.GetBoolean();
            }

            return false;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error checking premium status: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Checks in order: a signed-in user, fresh premium status, game support (fetched again if not
    /// yet known) and a Content folder. Progress runs from 0 to 40 during the download, then 45,
    /// 50, 55, 95 and 100, and resets to 0 in finally.
    /// </summary>
    [RelayCommand]
    private async Task InstallUEditor2Async()
    {
        // First check if user is signed in
        if (AuthService.Instance.CurrentUser == null)
        {
            NavigateToSignIn();
            return;
        }

        // Check comprehensive premium status via the license API
        IsPremiumUser = await CheckPremiumStatusAsync();
        if (!IsPremiumUser)
        {
            // IsPremiumUser was just refreshed from the license API, so a stale value from
            // initialization cannot let a non-premium user through.
            StatusMessage = "Unlocked+ is required to download and use UEditor 2.";
            return;
        }

        // Check if game is supported
        if (!IsGameSupported)
        {
            // Checking again also refreshes IsPremiumUser, which was already confirmed true just
            // above.
            await CheckGameSupportedAsync();
            if (!IsGameSupported)
            {
                StatusMessage = $"{Game.Name} is not supported.";
                return;
            }
        }

        if (string.IsNullOrEmpty(Game.ContentFolderPath))
        {
            StatusMessage = "Content folder not found.";
            return;
        }

        IsInstallingUEditor2 = true;
        UEditor2InstallProgress = 0;
        UEditor2InstallStatus = $"Installing ElsaRio 2 for {Game.Name}...";
        // The AppId in the temp name keeps installs for different games from sharing one temp
        // file.
        var tempBuildZip = Path.Combine(Path.GetTempPath(), $"ueditor2_build_{Game.AppId}.zip");

        try
        {
            // Ensure Paks folder exists
            var paksFolder = Path.Combine(Game.ContentFolderPath, "Paks");
            if (!Directory.Exists(paksFolder))
            {
                // CreateDirectory also creates any missing parents of Paks.
                Directory.CreateDirectory(paksFolder);
            }

            var buildZipUrl = $"{GameBuildsBaseUrl}/{Game.AppId}/build.zip";

            UEditor2InstallStatus = "Downloading UEditor2 base files...";
            // DownloadFileWithProgressAsync writes only UEditor2InstallProgress, mapping the
            // download onto 0 to 40 here.
            await DownloadFileWithProgressAsync(buildZipUrl, tempBuildZip, 0, 40);

            UEditor2InstallStatus = "Extracting UEditor2 files...";
            UEditor2InstallProgress = 45;

            var installedFiles = new List<string>();
            using (var archive = ZipFile.OpenRead(tempBuildZip))
            {
                foreach (var entry in archive.Entries)
                {
                    if (string.IsNullOrEmpty(entry.Name))
                        continue;

                    // Entry paths are relative to Paks, and the same relative FullName is recorded
                    // for uninstall.
                    var destPath = Path.Combine(paksFolder, entry.FullName);
                    var destDir = Path.GetDirectoryName(destPath);
                    
                    if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }

                    entry.ExtractToFile(destPath, overwrite: true);
                    installedFiles.Add(entry.FullName);
                }
            }

            UEditor2InstallProgress = 50;
            UEditor2InstallStatus = "Saving version info...";

            // Download and save version.txt
            var remoteVersionUrl = $"{GameBuildsBaseUrl}/{Game.AppId}/version.txt";
            // version.txt comes from its own request, next to build.zip under the same AppId
            // folder.
            var remoteVersion = await HttpClient.GetStringAsync(remoteVersionUrl);
            var versionFilePath = Path.Combine(paksFolder, "version.txt");
            await File.WriteAllTextAsync(versionFilePath, remoteVersion.Trim());
            installedFiles.Add("version.txt");

            UEditor2InstallProgress = 55;

            // Save version to game data
            Game.UEditor2Version = remoteVersion.Trim();
            // The list replaces any earlier one, so files from a previous install that are missing
            // from this archive are no longer tracked.
            Game.UEditor2InstalledFiles = installedFiles;
            UEditor2LocalVersion = remoteVersion.Trim();
            HasUEditor2Installed = true;
            IsUEditor2Outdated = false;

            // Progress moves from 55 to 95 with no work between; only the save remains after this
            // point.
            UEditor2InstallProgress = 95;
            await SaveGameDataAsync();

            UEditor2InstallProgress = 100;
            UEditor2InstallStatus = "ElsaRio 2 installed successfully!";
            // StatusMessage copies the install status so the general status line shows the result
            // too.
            StatusMessage = UEditor2InstallStatus;
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // EnsureSuccessStatusCode and GetStringAsync throw HttpRequestException with
            // StatusCode set, so a 404 on either build.zip or version.txt ends up here.
            StatusMessage = $"UEditor2 files not found for {Game.Name}.";
            UEditor2InstallStatus = StatusMessage;
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error installing ElsaRio 2: {ex.Message}";
            UEditor2InstallStatus = StatusMessage;
        }
        finally
        {
            // Clean up temp file
            if (File.Exists(tempBuildZip))
            {
                File.Delete(tempBuildZip);
            }

            IsInstallingUEditor2 = false;
            UEditor2InstallProgress = 0;
        }
    }

    /// <summary>
    /// Maps the fraction downloaded onto the range from progressStart to progressEnd; for example,
    /// with 0 and 40 and 3 MB read of 12 MB, progress is 0 + 0.25 * 40 = 10. Without a content
    /// length, progress is not updated. Errors propagate to the caller.
    /// </summary>
    private async Task DownloadFileWithProgressAsync(string url, string destinationPath, double progressStart, double progressEnd)
    {
        // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk
        // instead of being buffered in memory first.
        using var response = await HttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        response.EnsureSuccessStatusCode();

        var totalBytes = response.Content.Headers.ContentLength ?? -1;

        using var contentStream = await response.Content.ReadAsStreamAsync();
        using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None);

        var buffer = new byte[8192];
        long totalRead = 0;
        int bytesRead;

        while ((bytesRead = await contentStream.ReadAsync(buffer)) > 0)
        {
            await fileStream.WriteAsync(buffer.AsMemory(0, bytesRead));
            totalRead += bytesRead;

            if (totalBytes > 0)
            {
                UEditor2InstallProgress = progressStart + ((double)totalRead / totalBytes) * (progressEnd - progressStart);
            }
        }
    }

    /// <summary>
    /// Loads the whole library, finds the first record with this AppId, copies the three install
    /// fields and writes everything back. If no record matches, nothing is written and no error is
    /// raised; load and save errors are rethrown.
    /// </summary>
    private async Task SaveGameDataAsync()
    {
        try
        {
            var games = await LoadManagedGamesAsync();
            // Matches by AppId here, while DeleteGameAsync matches by FilePath.
            var gameToUpdate = games.FirstOrDefault(g => g.AppId == Game.AppId);
            if (gameToUpdate != null)
            {
                gameToUpdate.UEditor2Version = Game.UEditor2Version;
                gameToUpdate.ULoaderInstalledFiles = Game.ULoaderInstalledFiles;
                gameToUpdate.UEditor2InstalledFiles = Game.UEditor2InstalledFiles;
                await SaveManagedGamesAsync(games);
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error saving game data: {ex.Message}");
            throw; // the caller reports the failure: its installed files are not tracked
        }
    }

    [RelayCommand]
    private void GoBack()
    {
        // Detaches from AuthService before navigating, so this view model stops reacting to
        // sign-in changes once it is left.
        Cleanup();
        NavigateBackRequested?.Invoke(this, EventArgs.Empty);
    }
    
    /// <summary>
    /// AuthService.Instance keeps a reference to this object through the event until the handler is
    /// removed. Within this class only GoBack calls this; DeleteGameAsync does not.
    /// </summary>
    public void Cleanup()
    {
        AuthService.Instance.AuthStateChanged -= OnAuthStateChanged;
    }

    [RelayCommand]
    private async Task LaunchGame()
    {
        // Launching needs an existing executable file; a folder path alone is not enough.
        if (Game.Win64ExecutablePath == null || !File.Exists(Game.Win64ExecutablePath))
        {
            StatusMessage = "Game executable not found.";
            return;
        }

        try
        {
            // Update ULoader settings before launching
            if (HasULoaderInstalled && HasULoaderSettings)
            {
                // The license key is refreshed only when ULoader is installed and uloader.ini
                // exists; UpdateLicenseKeyInConfigAsync does nothing when the key comes back
                // empty.
                await UpdateLicenseKeyInConfigAsync();
            }

            // Shell execute starts the executable through the operating system shell, and the
            // working directory is its own folder.
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = Game.Win64ExecutablePath,
                WorkingDirectory = Path.GetDirectoryName(Game.Win64ExecutablePath),
                UseShellExecute = true
            };

            System.Diagnostics.Process.Start(startInfo);
            StatusMessage = $"Launching {Game.Name}...";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error launching game: {ex.Message}";
        }
    }

    [RelayCommand]
    private void ModifyGame()
    {
        IsModifying = true;
        StatusMessage = "Opening modification tools...";
        
        IsModifying = false;
        StatusMessage = "Modification feature coming soon!";
    }

    /// <summary>
    /// Deletes each recorded file of both add-ons, logging and skipping any that fail, then removes
    /// the game from the library and raises GameDeletedRequested. If loading or saving the library
    /// fails, the catch shows the error and the event is not raised.
    /// </summary>
    [RelayCommand]
    private async Task DeleteGameAsync()
    {
        try
        {
            StatusMessage = $"Removing {Game.Name} from library...";

            // Clean up ULoader files
            if (Game.ULoaderInstalledFiles.Count > 0 && !string.IsNullOrEmpty(Game.Win64FolderPath))
            {
                StatusMessage = "Cleaning up ULoader files...";
                
                foreach (var fileRelativePath in Game.ULoaderInstalledFiles)
                {
                    try
                    {
                        var filePath = Path.Combine(Game.Win64FolderPath, fileRelativePath);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"Error deleting ULoader file {fileRelativePath}: {ex.Message}");
                    }
                }
            }

            // Clean up UEditor 2 files
            if (Game.UEditor2InstalledFiles.Count > 0 && !string.IsNullOrEmpty(Game.ContentFolderPath))
            {
                StatusMessage = "Cleaning up UEditor2 files...";
                var paksFolder = Path.Combine(Game.ContentFolderPath, "Paks");
                
                foreach (var fileRelativePath in Game.UEditor2InstalledFiles)
                {
                    try
                    {
                        var filePath = Path.Combine(paksFolder, fileRelativePath);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Debug.WriteLine($"Error deleting UEditor2 file {fileRelativePath}: {ex.Message}");
                    }
                }
            }

            // Remove from managed games
            var games = await LoadManagedGamesAsync();
            // RemoveAll drops every record whose FilePath matches regardless of case, so two
            // entries differing only in letter case are both removed.
            games.RemoveAll(g => g.FilePath.Equals(Game.FilePath, StringComparison.OrdinalIgnoreCase));
            await SaveManagedGamesAsync(games);

            StatusMessage = $"Removed {Game.Name} from library.";

            // Request navigation back
            GameDeletedRequested?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error removing game: {ex.Message}";
        }
    }

    [RelayCommand]
    private void OpenGameFolder()
    {
        // FilePath is treated as the game's folder here; it must be an existing directory.
        if (string.IsNullOrEmpty(Game.FilePath) || !Directory.Exists(Game.FilePath))
        {
            StatusMessage = "Game folder not found.";
            return;
        }

        try
        {
            var startInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = Game.FilePath,
                UseShellExecute = true
            };

            // With shell execute, a directory path opens in the system's default file browser.
            System.Diagnostics.Process.Start(startInfo);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error opening folder: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task UninstallULoaderAsync()
    {
        // An empty tracked list means nothing is removed, even if ULoader files or version.txt
        // exist in the folder.
        if (Game.ULoaderInstalledFiles.Count == 0 || string.IsNullOrEmpty(Game.Win64FolderPath))
        {
            StatusMessage = "ULoader is not installed.";
            return;
        }

        try
        {
            StatusMessage = "Uninstalling ULoader...";

            // Delete only the files that ULoader installed
            foreach (var fileRelativePath in Game.ULoaderInstalledFiles.ToList())
            {
                try
                {
                    var filePath = Path.Combine(Game.Win64FolderPath, fileRelativePath);
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error deleting ULoader file {fileRelativePath}: {ex.Message}");
                }
            }

            // Clear installed files list
            Game.ULoaderInstalledFiles.Clear();

            // Update state
            ULoaderLocalVersion = string.Empty;
            HasULoaderInstalled = false;
            // Showing the banner again puts the view back in its state before the install.
            ShowULoaderBanner = true;
            IsULoaderOutdated = false;

            // Save updated game data
            await SaveGameDataAsync();

            // Reached only if SaveGameDataAsync did not throw; a save failure shows the error
            // message instead, although the files are already deleted.
            StatusMessage = "ULoader uninstalled successfully.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error uninstalling ULoader: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task UninstallUEditor2Async()
    {
        // As for ULoader, only tracked files are removed, relative to Content/Paks.
        if (Game.UEditor2InstalledFiles.Count == 0 || string.IsNullOrEmpty(Game.ContentFolderPath))
        {
            StatusMessage = "UEditor2 is not installed.";
            return;
        }

        try
        {
            StatusMessage = "Uninstalling UEditor2...";

            var paksFolder = Path.Combine(Game.ContentFolderPath, "Paks");
            
            // Delete only the files that UEditor2 installed
            foreach (var fileRelativePath in Game.UEditor2InstalledFiles.ToList())
            {
                try
                {
                    var filePath = Path.Combine(paksFolder, fileRelativePath);
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine($"Error deleting UEditor2 file {fileRelativePath}: {ex.Message}");
                }
            }

            // Clear installed files list
            Game.UEditor2InstalledFiles.Clear();

            // Clear version
            Game.UEditor2Version = null;
            // UEditor2Version is cleared with the list, so the persisted record and
            // CheckUEditor2StatusAsync both report no install.
            UEditor2LocalVersion = string.Empty;
            HasUEditor2Installed = false;
            IsUEditor2Outdated = false;

            // Save updated game data
            await SaveGameDataAsync();

            StatusMessage = "UEditor2 uninstalled successfully.";
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error uninstalling UEditor2: {ex.Message}";
        }
    }

    /// <summary>
    /// When Win64FolderPath is null this becomes a bare relative "uloader.ini"; every caller first
    /// checks Win64FolderPath.
    /// </summary>
    private string ULoaderIniPath => Path.Combine(Game.Win64FolderPath ?? "", "uloader.ini");

    /// <summary>
    /// Reads the ini line by line: blanks, lines starting with "#" and section headers are skipped.
    /// Keys are matched without regard to case, later duplicates win, unknown keys (license_key
    /// among them) are ignored, and missing keys keep their current values.
    /// </summary>
    private async Task LoadULoaderSettingsAsync()
    {
        try
        {
            // The flag is set before any property is assigned and cleared in finally, so no
            // assignment below schedules an auto-save.
            _isLoadingSettings = true;

            if (string.IsNullOrEmpty(Game.Win64FolderPath) || !File.Exists(ULoaderIniPath))
            {
                HasULoaderSettings = false;
                return;
            }

            HasULoaderSettings = true;
            var content = await File.ReadAllLinesAsync(ULoaderIniPath);

            foreach (var line in content)
            {
                var trimmed = line.Trim();
                if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith("#") || trimmed.StartsWith("["))
                    continue;

                // Splits only at the first '='; for example, "a=b=c" gives key "a" and value
                // "b=c", and a line with no '=' is skipped.
                var parts = trimmed.Split('=', 2);
                if (parts.Length != 2)
                    continue;

                var key = parts[0].Trim().ToLowerInvariant();
                var value = parts[1].Trim();

                switch (key)
                {
                    case "fallback_polling_timeout_seconds":
                        // int.TryParse rejects decimals, so "30.5" leaves the current value in
                        // place.
                        if (int.TryParse(value, out var fallbackTimeout))
                            FallbackPollingTimeoutSeconds = fallbackTimeout;
                        break;
                    case "developer_console":
                        // Booleans are true only for "true" in any letter case; any other value,
                        // such as "1" or "yes", sets false.
                        DeveloperConsoleEnabled = value.Equals("true", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "enable_cheat_manager":
                        EnableCheatManager = value.Equals("true", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "load_logic_mods":
                        LoadLogicMods = value.Equals("true", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "enable_console":
                        EnableConsole = value.Equals("true", StringComparison.OrdinalIgnoreCase);
                        break;
                    case "pre_scan_delay_seconds":
                        if (int.TryParse(value, out var preDelay))
                            PreScanDelaySeconds = preDelay;
                        break;
                    case "scan_timeout_seconds":
                        if (int.TryParse(value, out var scanTimeout))
                            ScanTimeoutSeconds = scanTimeout;
                        break;
                    case "scan_max_retries":
                        if (int.TryParse(value, out var scanRetries))
                            ScanMaxRetries = scanRetries;
                        break;
                    case "scan_retry_delay_seconds":
                        if (int.TryParse(value, out var retryDelay))
                            ScanRetryDelaySeconds = retryDelay;
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error loading ULoader settings: {ex.Message}");
            HasULoaderSettings = false;
        }
        finally
        {
            _isLoadingSettings = false;
        }
    }

    /// <summary>
    /// Calls the same license endpoint as CheckPremiumStatusAsync but reads license_key. Any
    /// failure, missing key or JSON null gives an empty string, never an exception.
    /// </summary>
    private async Task<string> GetLicenseKeyAsync()
    {
        try
        {
            var authService = AuthService.Instance;
            if (!authService.IsLoggedIn || string.IsNullOrEmpty(authService.AccessToken))
            {
                return string.Empty;
            }

            var request = new HttpRequestMessage(HttpMethod.Get, $"{ApiBaseUrl}/user/license");
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authService.AccessToken);

            var response = await HttpClient.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                return string.Empty;
            }

            var content = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(content);

            if (doc.RootElement.TryGetProperty("license_key", out var licenseKey))
            {
                return licenseKey.GetString() ?? string.Empty;
            }

            return string.Empty;
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error fetching license key: {ex.Message}");
            return string.Empty;
        }
    }

    /// <summary>
    /// Replaces every line that starts with "license_key=" after trimming, ignoring case. If there
    /// is none, the key is inserted at the end of the [License] section, and if that section is
    /// missing the file is written back unchanged. An empty key from the API leaves the file
    /// untouched.
    /// </summary>
    private async Task UpdateLicenseKeyInConfigAsync()
    {
        try
        {
            if (string.IsNullOrEmpty(Game.Win64FolderPath) || !File.Exists(ULoaderIniPath))
            {
                return;
            }

            var licenseKey = await GetLicenseKeyAsync();
            if (string.IsNullOrEmpty(licenseKey))
            {
                return;
            }

            var lines = await File.ReadAllLinesAsync(ULoaderIniPath);
            var newLines = new List<string>();
            var licenseKeyUpdated = false;

            foreach (var line in lines)
            {
                // Only the exact form "license_key=" matches; a line written as "license_key = x"
                // is kept as it is.
                if (line.Trim().StartsWith("license_key=", StringComparison.OrdinalIgnoreCase))
                {
                    newLines.Add($"license_key={licenseKey}");
                    licenseKeyUpdated = true;
                }
                else
                {
                    newLines.Add(line);
                }
            }

            // If license_key wasn't found, insert it in the [License] section
            if (!licenseKeyUpdated)
            {
                for (int i = 0; i < newLines.Count; i++)
                {
                    if (newLines[i].Trim().Equals("[License]", StringComparison.OrdinalIgnoreCase))
                    {
                        // Find the next section or end of file
                        int insertIndex = i + 1;
                        // The key goes just before the next section header; for example, with
                        // lines "[License]", "# note", "" and "[Loader]", insertIndex ends at 3
                        // and the key is placed before "[Loader]".
                        while (insertIndex < newLines.Count && !newLines[insertIndex].Trim().StartsWith("["))
                        {
                            insertIndex++;
                        }
                        newLines.Insert(insertIndex, $"license_key={licenseKey}");
                        break;
                    }
                }
            }

            // WriteAllLinesAsync ends each line with the platform's newline, whatever the file
            // used before.
            await File.WriteAllLinesAsync(ULoaderIniPath, newLines);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error updating license key in config: {ex.Message}");
        }
    }

    /// <summary>
    /// Rewrites the whole ini from the template below, with a fresh license key from the API, so
    /// comments or extra keys added to the file by hand are lost. The install flow, the reset, the
    /// auth handler and the debounced auto-save all call it.
    /// </summary>
    [RelayCommand]
    private async Task SaveULoaderSettingsAsync()
    {
        if (string.IsNullOrEmpty(Game.Win64FolderPath))
        {
            StatusMessage = "Cannot save settings: Win64 folder not found.";
            return;
        }

        IsSavingSettings = true;
        StatusMessage = "Saving ULoader settings...";

        try
        {
            // Get license key from API
            var licenseKey = await GetLicenseKeyAsync();

            // The keys match the ones LoadULoaderSettingsAsync reads. NaN falls back to the
            // default, and other values are truncated, so 12.7 is written as 12. Booleans are
            // lowered to "true" or "false".
            var iniContent = $@"[License]
# Your license key for the loader
license_key={licenseKey}

[Loader]
# Timeout in seconds for fallback polling (default: 30)
fallback_polling_timeout_seconds={(!double.IsNaN(FallbackPollingTimeoutSeconds) ? (int)FallbackPollingTimeoutSeconds : 30)}

[Game]
# Enable the in-game developer console (default: true)
developer_console={DeveloperConsoleEnabled.ToString().ToLowerInvariant()}

# Enable the cheat manager (default: true)
enable_cheat_manager={EnableCheatManager.ToString().ToLowerInvariant()}

# Enable loading of logic mods (default: false)
load_logic_mods={LoadLogicMods.ToString().ToLowerInvariant()}

[Scan]
# Delay in seconds before starting pattern scan (increase if DLL loads before game is ready)
pre_scan_delay_seconds={(!double.IsNaN(PreScanDelaySeconds) ? (int)PreScanDelaySeconds : 0)}

# Timeout in seconds for each pattern scan attempt (default: 60)
scan_timeout_seconds={(!double.IsNaN(ScanTimeoutSeconds) ? (int)ScanTimeoutSeconds : 60)}

# Number of times to retry the scan if it times out (default: 3)
scan_max_retries={(!double.IsNaN(ScanMaxRetries) ? (int)ScanMaxRetries : 3)}

# Delay in seconds between scan retries (default: 5)
scan_retry_delay_seconds={(!double.IsNaN(ScanRetryDelaySeconds) ? (int)ScanRetryDelaySeconds : 5)}

[Debug]
# Enable console (default: false)
enable_console={EnableConsole.ToString().ToLowerInvariant()}
";

            // The file is overwritten, or created if missing; the Win64 folder must already exist.
            await File.WriteAllTextAsync(ULoaderIniPath, iniContent);
            StatusMessage = "ULoader settings saved successfully!";
            // Set only after a successful write, so LaunchGame and auth changes then update the
            // key in this file.
            HasULoaderSettings = true;
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error saving settings: {ex.Message}";
        }
        finally
        {
            IsSavingSettings = false;
        }
    }

    [RelayCommand]
    private async Task ResetULoaderSettingsAsync()
    {
        // Cancelling first stops a save already scheduled from older values, and the flag stops
        // the nine assignments below from each scheduling a save.
        _saveDebounceCts?.Cancel();
        _isLoadingSettings = true;

        try
        {
            // Reset to defaults
            FallbackPollingTimeoutSeconds = 30;
            DeveloperConsoleEnabled = true;
            EnableCheatManager = true;
            LoadLogicMods = false;
            EnableConsole = false;
            PreScanDelaySeconds = 0;
            ScanTimeoutSeconds = 60;
            ScanMaxRetries = 3;
            ScanRetryDelaySeconds = 5;
        }
        finally
        {
            _isLoadingSettings = false;
        }

        // Save the defaults
        await SaveULoaderSettingsAsync();
    }

    /// <summary>
    /// A missing file gives an empty list, and a file whose JSON is the literal null also gives an
    /// empty list.
    /// </summary>
    private async Task<List<ManagedGame>> LoadManagedGamesAsync()
    {
        try
        {
            if (!File.Exists(ManagedGamesPath))
            {
                return new List<ManagedGame>();
            }

            var json = await File.ReadAllTextAsync(ManagedGamesPath);
            return JsonSerializer.Deserialize<List<ManagedGame>>(json) ?? new List<ManagedGame>();
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error loading managed games: {ex.Message}");
            throw; // an unreadable library is an error, not an empty one: saving over it would lose every game
        }
    }

    private async Task SaveManagedGamesAsync(List<ManagedGame> games)
    {
        try
        {
            // The UHub folder is created on first save, because the application data folder may
            // not contain it yet.
            var directory = Path.GetDirectoryName(ManagedGamesPath);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var options = new JsonSerializerOptions { WriteIndented = true };
            var json = JsonSerializer.Serialize(games, options);
            // The whole file is rewritten with the indented JSON of the given list.
            await File.WriteAllTextAsync(ManagedGamesPath, json);
        }
        catch (Exception ex)
        {
            System.Diagnostics.Debug.WriteLine($"Error saving managed games: {ex.Message}");
            throw;
        }
    }

    // Auto-save on property change with debounce
    private void TriggerAutoSave()
    {
        // Debounce: each change cancels the pending save and schedules a new one a second later;
        // for example, three changes 300 ms apart cause one save about one second after the last
        // change.
        if (_isLoadingSettings) return;

        // Cancel previous pending save
        _saveDebounceCts?.Cancel();
        _saveDebounceCts = new CancellationTokenSource();
        var token = _saveDebounceCts.Token;

        // Fire and forget with debounce
        _ = Task.Run(async () =>
        {
            try
            {
                // Cancellation makes Task.Delay throw TaskCanceledException, which the catch below
                // absorbs.
                await Task.Delay(1000, token);
                // This also covers a cancel that lands after the delay has ended but before the
                // save starts.
                if (!token.IsCancellationRequested)
                {
                    // The save is run on the UI thread because it sets bound properties such as
                    // StatusMessage and IsSavingSettings.
                    await Dispatcher.UIThread.InvokeAsync(async () => await SaveULoaderSettingsAsync());
                }
            }
            catch (TaskCanceledException)
            {
                // Ignore cancelled operations
            }
        }, token);
    }

    /// <summary>
    /// The toolkit calls these hooks only when a property's value actually changes, so setting the
    /// same value again does not schedule a save.
    /// </summary>
    partial void OnFallbackPollingTimeoutSecondsChanged(double value) => TriggerAutoSave();
    partial void OnDeveloperConsoleEnabledChanged(bool value) => TriggerAutoSave();
    partial void OnEnableCheatManagerChanged(bool value) => TriggerAutoSave();
    partial void OnLoadLogicModsChanged(bool value) => TriggerAutoSave();
    partial void OnEnableConsoleChanged(bool value) => TriggerAutoSave();
    partial void OnPreScanDelaySecondsChanged(double value) => TriggerAutoSave();
    partial void OnScanTimeoutSecondsChanged(double value) => TriggerAutoSave();
    partial void OnScanMaxRetriesChanged(double value) => TriggerAutoSave();
    partial void OnScanRetryDelaySecondsChanged(double value) => TriggerAutoSave();
}
