/*
 * Hosts the tweaks area: owns one PipeClientService for the "ULoader" pipe, shows its connection
 * state, and swaps child page view models by index. A loop started in the constructor waits two
 * seconds, then connects when not connected, or pings when connected and disconnects on a failed
 * ping. The service's ConnectionStateChanged event drives IsConnected and the status text and
 * colour. Changing SelectedPageIndex disposes the current page and builds a new one, giving page 1
 * the shared pipe service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ULauncher.NamedPipeClient;

namespace ULauncher.ViewModels
{
    public partial class TweaksViewModel : ViewModelBase, IDisposable
    {
        private const string PipeName = "ULoader";
        /// <summary>
        /// The delay comes before every attempt, so the first connect happens about two seconds
        /// after construction.
        /// </summary>
        private const int PollingIntervalMs = 2000;

        private readonly PipeClientService _pipeService;
        /// <summary>
        /// Used only by the polling loop; it is cancelled and disposed in Dispose.
        /// </summary>
        private readonly CancellationTokenSource _pollingCts = new();
        private bool _disposed;

        [ObservableProperty]
        private string _connectionStatus = "Disconnected";

        [ObservableProperty]
        private IBrush _connectionStatusColor = Brushes.Gray;

        [ObservableProperty]
        private bool _isConnected;

        [ObservableProperty]
        private ViewModelBase? _currentTweaksPage;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsHome))]
        private int _selectedPageIndex;

        /// <summary>
        /// Raises its change notification whenever SelectedPageIndex changes, through the attribute
        /// on the field.
        /// </summary>
        public bool IsHome => SelectedPageIndex == 0;

        public PipeClientService PipeService => _pipeService;

        public TweaksViewModel()
        {
            _pipeService = new PipeClientService(PipeName, ".");
            _pipeService.ConnectionStateChanged += OnConnectionStateChanged;
            
            // Initialize with Home page
            CurrentTweaksPage = CreatePage(0);
            
            // Not awaited; the returned task is discarded and the loop handles its own exceptions
            // until the token is cancelled.
            StartPollingAsync(_pollingCts.Token);
        }

        private ViewModelBase CreatePage(int index)
        {
            // Any index other than 0 or 1 falls back to the home page. The home page's callback
            // sets SelectedPageIndex, so its command goes through OnSelectedPageIndexChanged.
            return index switch
            {
                0 => new TweaksHomeViewModel(i => SelectedPageIndex = i),
                1 => new WorldOutlinerViewModel(_pipeService),
                _ => new TweaksHomeViewModel(i => SelectedPageIndex = i)
            };
        }

        /// <summary>
        /// The toolkit-generated setter calls this only when the value actually differs, so
        /// choosing the current page again does not rebuild it.
        /// </summary>
        partial void OnSelectedPageIndexChanged(int value)
        {
            // Dispose the previous page before replacing it
            if (CurrentTweaksPage is IDisposable disposable)
            {
                disposable.Dispose();
            }
            
            // A fresh page is built on every change, so per-page state is not kept across
            // navigation.
            CurrentTweaksPage = CreatePage(value);
        }

        private void OnConnectionStateChanged(object? sender, bool connected)
        {
            UpdateConnectionStatus(connected);
        }

        private void UpdateConnectionStatus(bool connected)
        {
            IsConnected = connected;

            if (connected)
            {
                ConnectionStatus = "Connected";
                ConnectionStatusColor = Brushes.Green;
            }
            else
            {
                ConnectionStatus = "Disconnected";
                ConnectionStatusColor = Brushes.Gray;
            }
        }

        private async Task StartPollingAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(PollingIntervalMs, cancellationToken);

                    // IsConnected, which is set only from ConnectionStateChanged, decides whether
                    // this round connects or pings.
                    if (!IsConnected)
                    {
                        await _pipeService.ConnectAsync(cancellationToken);
                    }
                    else
                    {
                        var pingResult = await _pipeService.PingAsync(cancellationToken);
                        if (!pingResult.Success)
                        {
                            // Drops the link so that a later round goes back to connecting once
                            // IsConnected turns false.
                            _pipeService.Disconnect();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation from the delay or the pipe calls ends the loop. Any other
                    // exception falls to the empty catch, and the loop retries after the next
                    // delay.
                    break;
                }
                catch
                {
                }
            }
        }

        [RelayCommand]
        private void NavigateToWorldOutliner()
        {
            SelectedPageIndex = 1;
        }

        [RelayCommand]
        private void NavigateToHome()
        {
            SelectedPageIndex = 0;
        }

        public void Dispose()
        {
            // A second call returns here, so the token source and service are disposed only once.
            if (_disposed) return;
            _disposed = true;

            // Cancel runs before Dispose so the pending delay observes cancellation and the loop
            // exits.
            _pollingCts.Cancel();
            _pollingCts.Dispose();
            _pipeService.ConnectionStateChanged -= OnConnectionStateChanged;
            _pipeService.Dispose();
            
            if (CurrentTweaksPage is IDisposable disposablePage)
            {
                disposablePage.Dispose();
            }
            
            GC.SuppressFinalize(this);
        }
    }
}
