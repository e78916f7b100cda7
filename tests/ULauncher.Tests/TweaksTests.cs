/*
 * Tests PipeClientService and the world outliner against Loader. Loader is a one-client named pipe
 * server that reads each request line as a PipeMessage and writes back the PipeResponse from
 * Respond as one JSON line. Each Loader uses a pipe name built from a new GUID, so servers from
 * different tests never meet. Respond can be replaced mid-test to change later answers, and
 * disposing the loader breaks the pipe to imitate a loader that stops.
 */
using System.IO.Pipes;
using System.Text.Json;
using Avalonia.Headless.XUnit;
using ULauncher.NamedPipeClient;
using ULauncher.ViewModels;

namespace ULauncher.Tests;

/// <summary>
///     The Tweaks page's pipe to the in-game loader, against a pipe server made here (one client, one JSON line each way).
/// </summary>
public class TweaksTests
{
    private sealed class Loader : IDisposable
    {
        private readonly NamedPipeServerStream _server;

        public Loader(Func<PipeMessage, PipeResponse> respond)
        {
            Respond = respond;
            // One instance only, so a second client cannot connect; the asynchronous option lets
            // the wait and the reads be awaited.
            _server = new NamedPipeServerStream(Name, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            // Starts waiting for the client as soon as the loader is built, before the service
            // connects.
            Serving = ServeAsync();
        }

        public string Name { get; } = "ULoaderTest" + Guid.NewGuid().ToString("N");
        public Func<PipeMessage, PipeResponse> Respond { get; set; }
        public Task Serving { get; }

        private async Task ServeAsync()
        {
            await _server.WaitForConnectionAsync();
            using var reader = new StreamReader(_server);
            // AutoFlush sends each reply at once, so the client can read an answer to every
            // request.
            using var writer = new StreamWriter(_server) { AutoFlush = true };
            // ReadLineAsync returns null when the client closes its end, which ends the loop.
            while (await reader.ReadLineAsync() is { } line)
                await writer.WriteLineAsync(JsonSerializer.Serialize(Respond(JsonSerializer.Deserialize<PipeMessage>(line)!)));
        }

        public void Dispose() => _server.Dispose();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Service_connects_pings_and_disconnects(bool loaderStops)
    {
        // Only ping succeeds, and every reply carries "pong".
        using var loader = new Loader(m => new PipeResponse { Success = m.Command == "ping", Data = "pong" });
        using var service = new PipeClientService(loader.Name);
        var states = new List<bool>();
        service.ConnectionStateChanged += (_, connected) => states.Add(connected);

        Assert.True(await service.ConnectAsync());
        Assert.Equal("pong", (await service.PingAsync())!.Data);
        if (loaderStops)
        {
            // Disposing the server breaks the pipe, so the next ping returns a response marked
            // unsuccessful.
            loader.Dispose();
            Assert.False((await service.PingAsync())!.Success);
        }
        service.Disconnect(); // as TweaksViewModel does when a ping fails, and through Dispose when the page is left

        Assert.False(service.IsConnected);
        // Exactly one connect event and one disconnect event, whether or not the loader stopped
        // first.
        Assert.Equal([true, false], states);
    }

    [Fact]
    public async Task A_registered_handler_receives_the_response_to_its_command()
    {
        using var loader = new Loader(m => new PipeResponse { Success = true, Data = m.Command + ":" + m.Payload });
        using var service = new PipeClientService(loader.Name);
        var handled = new List<string?>();
        // Handlers are keyed by command name, so the ping reply that follows never reaches the
        // echo handler.
        service.RegisterResponseHandler("echo", response => handled.Add(response.Data));
        Assert.True(await service.ConnectAsync());

        await service.EchoAsync("hello");
        await service.PingAsync();

        Assert.Equal(["echo:hello"], handled);
    }

    [AvaloniaFact]
    public async Task Outliner_lists_the_worlds_objects_and_shows_the_loaders_error()
    {
        using var loader = new Loader(_ => new PipeResponse
        {
            Success = true,
            Data = """[{"Name":"PersistentLevel","Address":"0x7FF6A1B2C3D0"},{"Name":"Pawn_0","Address":"0x7FF6A1C1A2F0"}]"""
        });
        using var service = new PipeClientService(loader.Name);
        Assert.True(await service.ConnectAsync());

        using var outliner = new WorldOutlinerViewModel(service); // asks at once
        // Polls up to 200 times at 10 ms for the outliner's first answer to arrive.
        for (var i = 0; i < 200 && outliner.ObjectCount == 0; i++) await Task.Delay(10);
        Assert.Equal(2, outliner.ObjectCount);
        Assert.Equal(["PersistentLevel", "Pawn_0"], outliner.WorldObjects.Select(o => o.Name));
        Assert.Equal("0x7FF6A1C1A2F0", outliner.WorldObjects[1].Address);
        Assert.Null(outliner.ErrorMessage);

        // Later requests get a failure, and Refresh must show the loader's error text.
        loader.Respond = _ => new PipeResponse { Success = false, Error = "No world loaded" };
        await outliner.RefreshCommand.ExecuteAsync(null);
        Assert.Equal("No world loaded", outliner.ErrorMessage);
    }
}
