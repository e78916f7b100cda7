using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ULauncher.NamedPipeClient;

/// <summary>
/// Extension methods for PipeClient to provide convenient helper methods.
/// </summary>
public static class PipeClientExtensions
{
    /// <summary>
    /// Sends a command and disposes the connection immediately after.
    /// Useful for one-shot communication.
    /// </summary>
    public static async Task<PipeResponse?> SendOnceAsync(string pipeName, string command, string? payload = null, CancellationToken cancellationToken = default)
    {
        // Disposed on return, so the connection lives only for this one command.
        using var client = new PipeClientService(pipeName);
        if (!await client.ConnectAsync(cancellationToken))
        {
            // A failed connect is reported as a failure response, not thrown.
            return new PipeResponse { Success = false, Error = "Failed to connect to pipe server." };
        }
        return await client.SendAsync(command, payload, cancellationToken);
    }

    /// <summary>
    /// Runs an action on the service, connecting first if disconnected.
    /// </summary>
    public static async Task<T> WithConnectionAsync<T>(
        this PipeClientService service,
        Func<PipeClientService, Task<T>> action,
        CancellationToken cancellationToken = default)
    {
        // Connects only when disconnected; unlike SendOnceAsync, a failed connect throws and the
        // action never runs.
        if (!service.IsConnected)
        {
            if (!await service.ConnectAsync(cancellationToken))
            {
                throw new InvalidOperationException("Failed to connect to pipe server.");
            }
        }
        return await action(service);
    }

    /// <summary>
    /// Sends a command and waits for a response with automatic retry on failure.
    /// </summary>
    public static async Task<PipeResponse?> SendWithRetryAsync(
        this PipeClientService service,
        string command,
        string? payload = null,
        int maxRetries = 3,
        int delayMs = 1000,
        CancellationToken cancellationToken = default)
    {
        PipeResponse? lastResponse = null;
        for (int i = 0; i < maxRetries; i++)
        {
            if (!service.IsConnected)
            {
                // The connect result is ignored; a failed connect still sends, and that failure
                // counts as one attempt.
                await service.ConnectAsync(cancellationToken);
            }

            lastResponse = await service.SendAsync(command, payload, cancellationToken);
            // Any response that is null or not successful counts as a failure and is retried.
            if (lastResponse?.Success == true)
            {
                return lastResponse;
            }

            // No wait after the last attempt: maxRetries 3 with delayMs 1000 gives at most 3 sends
            // and 2 seconds of waiting.
            if (i < maxRetries - 1)
            {
                // Cancelling during the wait throws instead of returning a response.
                await Task.Delay(delayMs, cancellationToken);
            }
        }
        // The fallback is used when maxRetries is 0 or less, so nothing was sent, or when the last
        // send returned null.
        return lastResponse ?? new PipeResponse { Success = false, Error = "Max retries exceeded." };
    }
}

/// <summary>
/// Represents a message to be sent over a named pipe.
/// </summary>
public class PipeMessage
{
    /// <summary>
    /// The command/action to perform.
    /// </summary>
    public string Command { get; set; } = string.Empty;

    /// <summary>
    /// Optional payload data.
    /// </summary>
    public string? Payload { get; set; }

    public PipeMessage()
    {
    }

    /// <summary>
    /// Command is used as the handler key in PipeClientService.SendAsync.
    /// </summary>
    public PipeMessage(string command, string? payload = null)
    {
        Command = command;
        Payload = payload;
    }
}

/// <summary>
/// Represents a response received from the pipe server.
/// </summary>
public class PipeResponse
{
    /// <summary>
    /// Whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Result data returned from the server.
    /// </summary>
    public string? Data { get; set; }

    /// <summary>
    /// Error message if the operation failed.
    /// </summary>
    public string? Error { get; set; }
}

/// <summary>
/// Provides high-level named pipe client service functionality.
/// </summary>
public class PipeClientService : IDisposable
{
    private readonly IPipeClient _client;
    private bool _disposed;

    /// <summary>
    /// Underlying pipe client.
    /// </summary>
    public IPipeClient Client => _client;

    /// <summary>
    /// Whether connected to the server.
    /// </summary>
    public bool IsConnected => _client.IsConnected;

    /// <summary>
    /// Event raised when connection state changes.
    /// </summary>
    public event EventHandler<bool>? ConnectionStateChanged;

    /// <summary>
    /// Pre-registered command handlers for responses.
    /// </summary>
    private readonly Dictionary<string, CommandHandler> _responseHandlers = new();

    /// <summary>
    /// Creates a pipe client service to connect to a named pipe server.
    /// </summary>
    /// <param name="pipeName">Name of the pipe to connect to.</param>
    /// <param name="serverName">The name of the remote server (use "." for local).</param>
    public PipeClientService(string pipeName, string serverName = ".")
    {
        _client = new PipeClient(pipeName, serverName);
        // Re-raises the client's event with this service as sender, so subscribers never see the
        // inner client.
        _client.ConnectionStateChanged += (_, connected) => ConnectionStateChanged?.Invoke(this, connected);
    }

    /// <summary>
    /// Creates a pipe client service with a pre-configured client.
    /// </summary>
    /// <param name="client">Pre-configured pipe client.</param>
    public PipeClientService(IPipeClient client)
    {
        // Only this constructor accepts an external client; the other always builds its own
        // PipeClient.
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _client.ConnectionStateChanged += (_, connected) => ConnectionStateChanged?.Invoke(this, connected);
    }

    /// <summary>
    /// Sets a pre-registered command handler for responses.
    /// </summary>
    /// <param name="command">The command name.</param>
    /// <param name="handler">The handler to invoke.</param>
    public void RegisterResponseHandler(string command, CommandHandler handler)
    {
        // One handler per command: registering again replaces the earlier one. Keys are matched by
        // the default ordinal, case-sensitive comparison.
        _responseHandlers[command] = handler;
    }

    /// <summary>
    /// Unregisters a previously registered response handler.
    /// </summary>
    /// <param name="command">The command name.</param>
    /// <returns>True if the handler was removed.</returns>
    public bool UnregisterResponseHandler(string command)
    {
        // False when no handler was registered for the command.
        return _responseHandlers.Remove(command);
    }

    /// <summary>
    /// Connects to the named pipe server.
    /// </summary>
    public Task<bool> ConnectAsync(CancellationToken cancellationToken = default)
        => _client.ConnectAsync(cancellationToken);

    /// <summary>
    /// Disconnects from the named pipe server.
    /// </summary>
    public void Disconnect() => _client.Disconnect();

    /// <summary>
    /// Sends a command to the server and waits for a response.
    /// </summary>
    public Task<PipeResponse?> SendAsync(string command, string? payload = null, CancellationToken cancellationToken = default)
        => SendAsync(new PipeMessage(command, payload), cancellationToken);

    /// <summary>
    /// Sends a message to the server and waits for a response; a handler registered for its command receives the response too.
    /// </summary>
    public async Task<PipeResponse?> SendAsync(PipeMessage message, CancellationToken cancellationToken = default)
    {
        var response = await _client.SendMessageAsync(message, cancellationToken);
        // The handler sees every non-null response, failures included, and runs before the caller
        // gets it; an exception it throws leaves SendAsync.
        if (response != null && _responseHandlers.TryGetValue(message.Command, out var handler)) handler(response);
        return response;
    }

    /// <summary>
    /// Sends a ping to test connectivity.
    /// </summary>
    public async Task<PipeResponse?> PingAsync(CancellationToken cancellationToken = default)
    {
        // These command strings are also the keys to use with RegisterResponseHandler.
        return await SendAsync("ping", null, cancellationToken);
    }

    /// <summary>
    /// Gets the server version.
    /// </summary>
    public async Task<PipeResponse?> GetVersionAsync(CancellationToken cancellationToken = default)
    {
        return await SendAsync("version", null, cancellationToken);
    }

    /// <summary>
    /// Sends an echo command to test data transfer.
    /// </summary>
    public async Task<PipeResponse?> EchoAsync(string message, CancellationToken cancellationToken = default)
    {
        return await SendAsync("echo", message, cancellationToken);
    }

    /// <summary>
    /// Gets the server status.
    /// </summary>
    public async Task<PipeResponse?> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        return await SendAsync("status", null, cancellationToken);
    }

    /// <summary>
    /// Disposes the pipe client service.
    /// </summary>
    public void Dispose()
    {
        // Repeated calls are no-ops, so the client is disposed once.
        if (_disposed) return;
        _disposed = true;
        _client.Dispose();
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// Handles the response to a command registered with <see cref="PipeClientService.RegisterResponseHandler"/>.
/// </summary>
public delegate void CommandHandler(PipeResponse response);
