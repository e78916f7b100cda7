// ServiceStandIn: a small local replacement for the remote services ULauncher calls, for trying
// and testing the launcher without them. Point the launcher at it with ULAUNCHER_SERVER=http://127.0.0.1:5080
// (that variable replaces scheme+host+port of every remote address the launcher names; paths stay).
// This file stands in for:
//   - the launcher's catalog/support API   GET /api/v1/games/steam/{appid}        (data/supported.json)
//   - the Steam store API                  GET /api/appdetails?appids={id}         (data/steam/{id}.json)
//   - the vendor store's ULoader download  GET /suite/uloader/version.txt|ULoader.zip (data/uloader/)
//   - the vendor store's game builds       GET /game-builds/{appid}/version.txt|build.zip (data/game-builds/{appid}/)
//   - the licence API, which ALWAYS refuses (403): no data, setting or header makes it grant a licence
//   - header images                        GET /images/{appid}.png (solid colour, rendered on the fly, Png.cs)
// The sign-in service (/auth/v1/...) is in Auth.cs.
//
// Start (from the repo root):  dotnet run --project stubs/ServiceStandIn -- [--port 5080] [--data <dir>]
// Data folder: --data <dir>, else the first existing of ./stubs/ServiceStandIn/data, ./data and
// <project>/data seen from the build output. Files are read on every request, so edits apply at once.
// Listens on 127.0.0.1 only and logs one line per request.
using System.IO.Compression;
using System.Text.Json.Nodes;
using ServiceStandIn;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var port = int.TryParse(builder.Configuration["port"], out var p) ? p : 5080;
var data = Path.GetFullPath(builder.Configuration["data"]
    ?? new[] { "stubs/ServiceStandIn/data", "data", Path.Combine(AppContext.BaseDirectory, "../../../data") }
        .FirstOrDefault(Directory.Exists) ?? "data");
if (!Directory.Exists(data)) { Console.Error.WriteLine($"Data folder not found: {data}"); return 1; }

var app = builder.Build();
app.Urls.Add($"http://127.0.0.1:{port}");
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

string DataPath(params string[] parts) => Path.Combine([data, .. parts]);
JsonNode? ReadJson(string path) => File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null;
IResult NotFound(string error) => Results.Json(new { error }, statusCode: 404);

// Catalog/support API: 200 with the catalog entry for supported app ids, 404 otherwise.
app.MapGet("/api/v1/games/steam/{appid}", (string appid) =>
    (ReadJson(DataPath("supported.json")) as JsonArray)?.FirstOrDefault(g => (string?)g?["steam_app_id"] == appid) is { } game
        ? Results.Json(game) : NotFound($"Steam app {appid} is not supported"));

// Steam store: {"<id>": {"success": true, "data": {...}}} from data/steam/<id>.json, else {"<id>": {"success": false}}.
// A header_image starting with "/" is made absolute against the address the caller used to reach this server.
app.MapGet("/api/appdetails", (string? appids, HttpRequest req) =>
{
    var result = new JsonObject();
    foreach (var id in (appids ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
    {
        var file = DataPath("steam", $"{id}.json");
        if (!id.All(char.IsAsciiDigit) || ReadJson(file) is not JsonObject details) { result[id] = new JsonObject { ["success"] = false }; continue; }
        if ((string?)details["header_image"] is { } img && img.StartsWith('/'))
            details["header_image"] = $"{req.Scheme}://{req.Host}{img}";
        result[id] = new JsonObject { ["success"] = true, ["data"] = details };
    }
    return Results.Json(result);
});

// Vendor store downloads: version.txt as text, the zip built in memory from the folder's files/ sub-folder.
IResult Version(string dir) => File.Exists(Path.Combine(dir, "version.txt"))
    ? Results.Text(File.ReadAllText(Path.Combine(dir, "version.txt")).Trim(), "text/plain") : NotFound("No version.txt");
IResult Zip(string dir)
{
    var files = Path.Combine(dir, "files");
    if (!Directory.Exists(files)) return NotFound("No files to zip");
    using var ms = new MemoryStream();
    using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        foreach (var f in Directory.EnumerateFiles(files, "*", SearchOption.AllDirectories).Order())
            zip.CreateEntryFromFile(f, Path.GetRelativePath(files, f).Replace('\\', '/'));
    return Results.Bytes(ms.ToArray(), "application/zip");
}
app.MapGet("/suite/uloader/version.txt", () => Version(DataPath("uloader")));
app.MapGet("/suite/uloader/ULoader.zip", () => Zip(DataPath("uloader")));
app.MapGet("/game-builds/{appid:long}/version.txt", (long appid) => Version(DataPath("game-builds", appid.ToString())));
app.MapGet("/game-builds/{appid:long}/build.zip", (long appid) => Zip(DataPath("game-builds", appid.ToString())));

// Licence API: always refuses, whatever the method, token or data folder.
app.Map("/api/v1/user/license", () =>
    Results.Json(new { error = "No licence is available from the local stand-in" }, statusCode: 403));

app.MapGet("/images/{appid:long}.png", (long appid) => Results.Bytes(Png.Solid(460, 215, appid), "image/png"));

Auth.Map(app, data);
app.MapFallback(() => NotFound("Not found"));

Console.WriteLine($"ServiceStandIn on http://127.0.0.1:{port}, data folder {data}");
app.Run();
return 0;
