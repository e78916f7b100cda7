using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ULauncher.Tests;

/// <summary>
///     A small HTTP server on 127.0.0.1 for tests; <see cref="Respond" /> answers each request.
/// </summary>
public sealed class Loopback : IDisposable
{
    private readonly HttpListener _listener = new();

    public Loopback(Func<HttpListenerRequest, (int Status, byte[] Body)> respond)
    {
        Respond = respond;
        // Port 0 lets the OS pick a free port; the probe is stopped so HttpListener can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}";
        // HttpListener prefixes must end with "/".
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        // Serves in the background; the constructor returns once listening.
        _ = Task.Run(ServeAsync);
    }

    public string Url { get; }
    public Func<HttpListenerRequest, (int Status, byte[] Body)> Respond { get; set; }
    public List<string> Requests { get; } = [];

    public static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }

            // Kept as "METHOD path?query", e.g. "POST /auth/v1/redeem", the form the tests look
            // for.
            lock (Requests) Requests.Add($"{context.Request.HttpMethod} {context.Request.Url!.PathAndQuery}");
            // Respond runs on the serve task, one request at a time.
            var (status, body) = Respond(context.Request);
            context.Response.StatusCode = status;
            await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}

/// <summary>
///     Tests that change process-wide state (environment variables such as ULAUNCHER_SERVER, the shared
///     data folder under the test HOME) run one at a time in this collection.
/// </summary>
[CollectionDefinition("Process state", DisableParallelization = true)]
public class ProcessStateCollection;
