/*
 * Backs a settings page that shows sign-in state and application update status. The constructor
 * reads the current version from its own UpdateService and copies the shared AuthService user into
 * IsActuallySignedIn and UserEmail. It then subscribes to AuthStateChanged and starts an update
 * check without awaiting it. Commands check for updates, download with progress and then apply,
 * sign out, or raise SignInRequested for the host to handle. Dispose removes the AuthStateChanged
 * handler, which the singleton otherwise keeps referencing.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ULauncher.Services;

namespace ULauncher.ViewModels
{
    public partial class SettingsViewModel : ViewModelBase, IDisposable
    {
        private readonly UpdateService _updateService;

        [ObservableProperty]
        private string _userEmail = string.Empty;

        [ObservableProperty]
        private bool _isSigningOut;

        [ObservableProperty]
        private bool _isActuallySignedIn;

        [ObservableProperty]
        private string _currentVersion = "Development";

        [ObservableProperty]
        private bool _isUpdateAvailable;

        [ObservableProperty]
        private bool _isCheckingForUpdates;

        [ObservableProperty]
        private bool _isDownloadingUpdate;

        [ObservableProperty]
        private int _downloadProgress;

        [ObservableProperty]
        private string _updateStatusMessage = string.Empty;

        [ObservableProperty]
        private string? _updateVersion;

        public event EventHandler? SignInRequested;

        public SettingsViewModel()
        {
            _updateService = new UpdateService();
            // Falls back to "Development" when the service reports no version, which matches the
            // field's initial value.
            CurrentVersion = _updateService.CurrentVersion ?? "Development";

            // The state is filled in before subscribing, so the page shows correct values even if
            // no auth change ever fires.
            UpdateAuthState();
            AuthService.Instance.AuthStateChanged += OnAuthStateChanged;

            // Check for updates on startup
            CheckForUpdatesAsync();
        }

        private void OnAuthStateChanged(object? sender, EventArgs e)
        {
            UpdateAuthState();
        }

        // The main window disposes the page it leaves; a new one is made at the next visit.
        public void Dispose() => AuthService.Instance.AuthStateChanged -= OnAuthStateChanged;

        private void UpdateAuthState()
        {
            var user = AuthService.Instance.CurrentUser;
            // Signed-in is decided by CurrentUser alone; the displayed email is read separately
            // and shows "Signed In" when it is null.
            IsActuallySignedIn = user != null;

            if (IsActuallySignedIn)
            {
                UserEmail = AuthService.Instance.UserEmail ?? "Signed In";
            }
            else
            {
                UserEmail = "Guest (Not Signed In)";
            }
        }

        [RelayCommand]
        private async Task CheckForUpdatesAsync()
        {
            // When not installed, this returns before IsCheckingForUpdates is set, so no busy
            // state appears and only the development-mode message is shown.
            if (!_updateService.IsInstalled)
            {
                UpdateStatusMessage = "Running in development mode";
                return;
            }

            IsCheckingForUpdates = true;
            UpdateStatusMessage = "Checking for updates...";

            try
            {
                var hasUpdate = await _updateService.CheckForUpdatesAsync();
                IsUpdateAvailable = hasUpdate;

                if (hasUpdate && _updateService.PendingUpdate != null)
                {
                    // The version comes from the pending update's target full release; for
                    // example, 1.2.3 gives the message "Update available: v1.2.3".
                    UpdateVersion = _updateService.PendingUpdate.TargetFullRelease.Version.ToString();
                    UpdateStatusMessage = $"Update available: v{UpdateVersion}";
                }
                else
                {
                    UpdateStatusMessage = "You're up to date!";
                }
            }
            catch (Exception ex)
            {
                UpdateStatusMessage = $"Update check failed: {ex.Message}";
            }
            finally
            {
                // Clears the busy flag on success and on failure alike.
                IsCheckingForUpdates = false;
            }
        }

        [RelayCommand]
        private async Task DownloadAndApplyUpdateAsync()
        {
            // Does nothing unless the last check set IsUpdateAvailable to true.
            if (!IsUpdateAvailable) return;

            IsDownloadingUpdate = true;
            DownloadProgress = 0;
            UpdateStatusMessage = "Downloading update...";

            try
            {
                // The callback receives an integer percentage; for example, 42 sets
                // DownloadProgress to 42 and shows "Downloading update... 42%".
                await _updateService.DownloadUpdateAsync(progress =>
                {
                    DownloadProgress = progress;
                    UpdateStatusMessage = $"Downloading update... {progress}%";
                });

                UpdateStatusMessage = "Restarting to apply update...";
                // IsDownloadingUpdate is cleared only in the catch below, so on this path it stays
                // true after the call.
                _updateService.ApplyUpdateAndRestart(null);
            }
            catch (Exception ex)
            {
                UpdateStatusMessage = $"Update failed: {ex.Message}";
                IsDownloadingUpdate = false;
            }
        }

        [RelayCommand]
        private async Task SignOutAsync()
        {
            // The signed-in fields are not changed here; they change only when AuthStateChanged
            // fires and calls UpdateAuthState.
            IsSigningOut = true;
            try
            {
                await AuthService.Instance.LogoutAsync();
            }
            finally
            {
                IsSigningOut = false;
            }
        }

        [RelayCommand]
        private void SignIn()
        {
            // Only raises the event; with no subscriber, nothing happens.
            SignInRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
