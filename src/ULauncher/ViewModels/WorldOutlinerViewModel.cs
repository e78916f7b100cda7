/*
 * Asks ULoader over the pipe for the running world's objects and lists them: once on creation, on
 * the Refresh command, and every two seconds while AutoRefresh is on. RefreshAsync skips a call
 * while another is in flight or after disposal. ShowResponse either replaces the whole list or, on
 * failure, keeps the last list and sets ErrorMessage.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ULauncher.Models;
using ULauncher.NamedPipeClient;

namespace ULauncher.ViewModels
{
    /// <summary>
    /// Lists the objects of the running game's world, as ULoader reports them over the pipe.
    /// </summary>
    public partial class WorldOutlinerViewModel : ViewModelBase, IDisposable
    {
        private const string WorldObjectsCommand = "get_world_objects";
        private const int AutoRefreshIntervalMs = 2000;

        private readonly PipeClientService _pipeService;
        private readonly DispatcherTimer _autoRefreshTimer;
        private bool _disposed;

        /// <summary>
        /// The list is replaced rather than edited, so each load raises this property's change and,
        /// through NotifyPropertyChangedFor, ObjectCount's as well.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ObjectCount))]
        private ObservableCollection<WorldObject> _worldObjects = new();

        [ObservableProperty]
        private WorldObject? _selectedObject;

        [ObservableProperty]
        private bool _autoRefresh;

        [ObservableProperty]
        private bool _isLoading;

        [ObservableProperty]
        private string? _errorMessage;

        public int ObjectCount => WorldObjects.Count;

        public WorldOutlinerViewModel(PipeClientService pipeService)
        {
            _pipeService = pipeService;
            _autoRefreshTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(AutoRefreshIntervalMs) };
            _autoRefreshTimer.Tick += async (_, _) => await RefreshAsync();
            _ = RefreshAsync();
        }

        partial void OnAutoRefreshChanged(bool value)
        {
            if (value) _autoRefreshTimer.Start();
            else _autoRefreshTimer.Stop();
        }

        [RelayCommand]
        private async Task RefreshAsync()
        {
            // IsLoading is set before the await, so a timer tick or command arriving while the
            // previous request waits returns at once and requests never overlap.
            if (_disposed || IsLoading) return;

            IsLoading = true;
            try
            {
                var response = await _pipeService.SendAsync(WorldObjectsCommand);
                ShowResponse(response);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Shows the loader's answer: the world's objects, or the error it reports.
        /// </summary>
        public void ShowResponse(PipeResponse? response)
        {
            if (response is null || !response.Success)
            {
                ErrorMessage = response?.Error ?? "No response from ULoader.";
                return;
            }

            try
            {
                // A success without data reads as an empty array, so it clears the list instead of
                // keeping stale objects.
                var objects = JsonSerializer.Deserialize<WorldObject[]>(response.Data ?? "[]") ?? [];
                WorldObjects = new ObservableCollection<WorldObject>(objects);
                ErrorMessage = null;
            }
            catch (JsonException ex)
            {
                ErrorMessage = $"Unreadable world objects: {ex.Message}";
            }
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // Stopping the timer ends auto-refresh. A refresh already awaiting its answer still
            // finishes and shows that answer.
            _autoRefreshTimer.Stop();
            GC.SuppressFinalize(this);
        }
    }
}
