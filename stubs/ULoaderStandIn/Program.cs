// ULoaderStandIn: a stand-in for ULoader's side of the named pipe "ULoader".
// The real ULoader is a mod loader that runs inside the Unreal Engine game and serves that pipe;
// this console program serves it instead, so the launcher's Tweaks page and World Outliner can be
// tried without a game. Protocol (see src/NamedPipeClient/PipeClient.cs): the client writes one JSON
// PipeMessage {"Command","Payload"} per line and reads one JSON PipeResponse {"Success","Data","Error"}
// per line. World objects come from a text file, one "<name> <address>" per line, re-read per request.
// Usage: dotnet run --project stubs/ULoaderStandIn -- <world-file>        (Ctrl+C stops it)
using System.IO.Pipes;
using System.Text;
using System.Text.Json;

const string PipeName = "ULoader";
const string Version = "ULoaderStandIn 1.0";

if (args.Length != 1)
{
    Console.Error.WriteLine("Usage: ULoaderStandIn <world-file>");
    return 1;
}

var worldPath = Path.GetFullPath(args[0]);
using var cts = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; cts.Cancel(); };
Console.WriteLine($"{Version}: serving pipe '{PipeName}', world file {worldPath}. Ctrl+C stops.");

var connectionId = 0;
try
{
    while (true)
    {
        // A fresh server instance per client, so clients can reconnect (and several may be connected).
        var server = new NamedPipeServerStream(PipeName, PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        try { await server.WaitForConnectionAsync(cts.Token); }
        catch { await server.DisposeAsync(); throw; }
        _ = ServeAsync(server, ++connectionId, cts.Token);
    }
}
catch (OperationCanceledException) { }
Console.WriteLine("Stopped.");
return 0;

async Task ServeAsync(NamedPipeServerStream pipe, int id, CancellationToken ct)
{
    Console.WriteLine($"[{id}] client connected");
    try
    {
        await using (pipe)
        {
            using var reader = new StreamReader(pipe, Encoding.UTF8); // strips the BOM the client's writer sends
            await using var writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
            while (await reader.ReadLineAsync(ct) is { } line)
            {
                if (line.Length == 0) continue;
                Response response;
                string command = "?", payload = "";
                try
                {
                    var message = JsonSerializer.Deserialize<Message>(line);
                    command = message?.Command ?? "";
                    payload = message?.Payload ?? "";
                    response = Handle(command, message?.Payload);
                }
                catch (JsonException ex) { response = new(false, null, $"Bad request: {ex.Message}"); }
                Console.WriteLine($"[{DateTime.Now:HH:mm:ss}] [{id}] {command} {payload}".TrimEnd()
                    + (response.Success ? " -> ok" : $" -> error: {response.Error}"));
                await writer.WriteLineAsync(JsonSerializer.Serialize(response));
            }
        }
    }
    catch (OperationCanceledException) { }
    catch (IOException ex) { Console.WriteLine($"[{id}] pipe error: {ex.Message}"); }
    Console.WriteLine($"[{id}] client disconnected");
}

Response Handle(string command, string? payload)
{
    switch (command)
    {
        case "ping": return new(true, "pong", null);
        case "version": return new(true, Version, null);
        case "echo": return new(true, payload, null);
        case "status":
            var count = TryReadWorld(out var objects, out _) ? objects.Count : (int?)null;
            return new(true, JsonSerializer.Serialize(new { world = Path.GetFileName(worldPath), objects = count }), null);
        case "get_world_objects":
            return TryReadWorld(out var list, out var error)
                ? new(true, JsonSerializer.Serialize(list), null)
                : new(false, null, error);
        default: return new(false, null, $"Unknown command: {command}");
    }
}

bool TryReadWorld(out List<WorldObject> objects, out string? error)
{
    objects = [];
    error = null;
    try
    {
        foreach (var raw in File.ReadAllLines(worldPath))
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith('#')) continue;
            var split = line.LastIndexOfAny([' ', '\t']);
            objects.Add(split < 0 ? new(line, "") : new(line[..split].TrimEnd(), line[(split + 1)..]));
        }
        return true;
    }
    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
    {
        error = $"Cannot read world file '{worldPath}': {ex.Message}";
        return false;
    }
}

// Same JSON shapes as ULauncher.NamedPipeClient.PipeMessage / PipeResponse and ULauncher.Models.WorldObject.
record Message(string? Command, string? Payload);
record Response(bool Success, string? Data, string? Error);
record WorldObject(string Name, string Address);
