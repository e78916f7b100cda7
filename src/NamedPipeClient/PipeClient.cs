using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace ULauncher.NamedPipeClient;

/// <summary>
/// Named pipe client interface for communicating with a named pipe server.
/// </summary>
public interface IPipeClient : IDisposable
{
    /// <summary>
    /// Whether connected to the server.
    /// </summary>
    bool IsConnected { get; }

    /// <summary>
    /// Connects to the named pipe server.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if connection successful, false otherwise.</returns>
    Task<bool> ConnectAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Disconnects from the named pipe server.
    /// </summary>
    void Disconnect();

    /// <summary>
    /// Sends a command to the server and waits for a response.
    /// </summary>
    Task<PipeResponse?> SendCommandAsync(string command, string? payload = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a message to the server and waits for a response.
    /// </summary>
    Task<PipeResponse?> SendMessageAsync(PipeMessage message, CancellationToken cancellationToken = default);

    /// <summary>
    /// Event raised when connection state changes.
    /// </summary>
    event EventHandler<bool>? ConnectionStateChanged;

    /// <summary>
    /// Event raised when a message is received.
    /// </summary>
    event EventHandler<PipeResponse>? MessageReceived;
}

/// <summary>
/// Named pipe implementation of IPipeClient.
/// </summary>
public class PipeClient : IPipeClient
{
    private readonly string _pipeName;
    private readonly string _serverName;
    private readonly int _connectionTimeoutMs;
    private NamedPipeClientStream? _pipeStream;
    private StreamReader? _reader;
    private StreamWriter? _writer;
    private bool _disposed;

    /// <summary>
    /// Whether the client is currently connected to the server.
    /// </summary>
    public bool IsConnected => _pipeStream?.IsConnected ?? false;

    /// <summary>
    /// Event raised when connection state changes.
    /// </summary>
    public event EventHandler<bool>? ConnectionStateChanged;

    /// <summary>
    /// Event raised when a message is received from the server.
    /// </summary>
    public event EventHandler<PipeResponse>? MessageReceived;

    /// <summary>
    /// One request/response pair at a time, so concurrent sends cannot interleave lines or read
    /// each other's response.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);

    /// <summary>
    /// Creates a new named pipe client.
    /// </summary>
    /// <param name="pipeName">Name of the pipe to connect to.</param>
    /// <param name="serverName">The name of the remote server (use "." for local).</param>
    /// <param name="connectionTimeoutMs">Default connection timeout in milliseconds.</param>
    public PipeClient(string pipeName, string serverName = ".", int connectionTimeoutMs = 5000)
    {
        // Only the pipe name is checked; serverName is passed on as given.
        _pipeName = pipeName ?? throw new ArgumentNullException(nameof(pipeName));
        _serverName = serverName;
        _connectionTimeoutMs = connectionTimeoutMs;
    }

    /// <summary>
    /// Connects to the named pipe server.
    /// </summary>
    public async Task<bool> ConnectAsync(CancellationToken cancellationToken = default)
    {
        // No new stream is created and no event is raised when already connected.
        if (IsConnected) return true;
        Disconnect(); // a pipe the server broke is released, and reported, before the next one

        try
        {
            _pipeStream = new NamedPipeClientStream(
                _serverName,
                _pipeName,
                PipeDirection.InOut,
                PipeOptions.Asynchronous);

            // Whichever fires first, the caller's token or the per-call timeout, cancels the
            // connect; either ends as false below.
            using var timeoutCts = new CancellationTokenSource(_connectionTimeoutMs);
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);

            await _pipeStream.ConnectAsync(linkedCts.Token);
            // Reader and writer exist only after a completed connect; Disconnect relies on that to
            // decide whether to raise the event.
            _reader = new StreamReader(_pipeStream, Encoding.UTF8);
            // AutoFlush makes each request reach the server before the response is awaited.
            _writer = new StreamWriter(_pipeStream, Encoding.UTF8) { AutoFlush = true };

            ConnectionStateChanged?.Invoke(this, true);
            return true;
        }
        catch (Exception)
        {
            // A failed or cancelled attempt returns false and never throws.
            Disconnect();
            return false;
        }
    }

    /// <summary>
    /// Disconnects from the named pipe server.
    /// </summary>
    public void Disconnect()
    {
        var wasConnected = _writer != null; // set once connected; a pipe the server broke no longer reports IsConnected

        try { _writer?.Dispose(); } catch (IOException) { } // first, while the pipe is open; a pipe the server broke takes no final flush
        _reader?.Dispose();
        // Still needed when connect failed before the reader existed; disposing an already
        // disposed stream is harmless.
        _pipeStream?.Dispose();

        _reader = null;
        _writer = null;
        _pipeStream = null;

        // Raised once per connection, so repeated Disconnect calls report false only the first
        // time.
        if (wasConnected)
        {
            ConnectionStateChanged?.Invoke(this, false);
        }
    }

    /// <summary>
    /// Sends a message to the server and waits for a response.
    /// </summary>
    public async Task<PipeResponse?> SendMessageAsync(PipeMessage message, CancellationToken cancellationToken = default)
    {
        if (!IsConnected)
        {
            return new PipeResponse { Success = false, Error = "Not connected to pipe server." };
        }

        // Cancellation while waiting here throws out of the method, unlike cancellation during the
        // read, which becomes a failure response.
        await _sendLock.WaitAsync(cancellationToken);
        try
        {
            var json = JsonSerializer.Serialize(message);
            // One JSON object per line; default serializer output is unindented and escapes
            // newlines inside strings, so a message never spans lines.
            await _writer!.WriteLineAsync(json);

            var responseJson = await _reader!.ReadLineAsync(cancellationToken);
            // A null line means the server closed the pipe.
            if (string.IsNullOrEmpty(responseJson))
            {
                return new PipeResponse { Success = false, Error = "Empty response from server." };
            }

            try
            {
                // Property names match case-sensitively: a line such as {"success":true} yields
                // Success false. A non-JSON line, or the JSON literal null, is returned as
                // successful raw Data.
                return JsonSerializer.Deserialize<PipeResponse>(responseJson)
                    ?? new PipeResponse { Success = true, Data = responseJson };
            }
            catch (JsonException)
            {
                return new PipeResponse { Success = true, Data = responseJson };
            }
        }
        catch (Exception ex)
        {
            // Any failure mid-exchange leaves the stream position unknown, so the pipe is dropped
            // and the next ConnectAsync starts fresh.
            Disconnect();
            return new PipeResponse { Success = false, Error = $"Communication error: {ex.Message}" };
        }
        finally
        {
            // Also runs on the early returns inside the try.
            _sendLock.Release();
        }
    }

    /// <summary>
    /// Sends a command to the server and waits for a response.
    /// </summary>
    public Task<PipeResponse?> SendCommandAsync(string command, string? payload = null, CancellationToken cancellationToken = default)
    {
        var message = new PipeMessage(command, payload);
        return SendMessageAsync(message, cancellationToken);
    }

    /// <summary>
    /// Disposes the pipe client.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Disconnect();
        // Disconnect runs first, so subscribers still get the false event before the lock is gone.
        _sendLock.Dispose();
        GC.SuppressFinalize(this);
    }
}
