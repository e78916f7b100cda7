// Stands in for the launcher's sign-in service: part of ServiceStandIn, a small local replacement
// for the launcher's remote services, for trying and testing ULauncher.
//
// Contract (all bodies JSON, times ISO-8601 UTC "yyyy-MM-ddTHH:mm:ssZ"):
//   POST /auth/v1/sign-in   body {"email","password"}
//        200 {"access_token","refresh_token","expires_at","user":{"id","email"}}
//        400 {"error":"Email and password are required"}   401 {"error":"Invalid email or password"}
//   POST /auth/v1/redeem    header Authorization: Bearer <refresh_token>
//        (body may hold {"user_id","email","refresh_token"}; its refresh_token is used only without the header)
//        200 {"expires_at","code":"<new access token>","access_token":"<same>","user":{"id","email"}}
//        The old access token stops working, the refresh token stays, expires_at moves to now + session length.
//        401 {"error":"Invalid or expired session"} for an unknown, signed-out or expired session.
//   GET  /auth/v1/user      header Authorization: Bearer <access_token>   200 {"id","email"} or 401
//   POST /auth/v1/sign-out  header Authorization: Bearer <access or refresh token>
//        204 always; that session's access and refresh tokens stop working.
// A session (both tokens) lasts 7 days, or "session_hours" of the user's entry in data/users.json:
//   [{"id":"u1","email":"player@example.com","password":"secret123","session_hours":0.5}]
// users.json is read on every sign-in. Sessions live in memory and in data/sessions.json, so they
// survive a restart of the stand-in. Tokens are 32 random bytes, hex.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServiceStandIn;

public static class Auth
{
    record User(string Id, string Email, string Password, double? SessionHours);
    record Session(string AccessToken, string RefreshToken, string UserId, string Email, double Hours, DateTime ExpiresAt);

    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, PropertyNameCaseInsensitive = true, WriteIndented = true };
    static readonly Lock Gate = new();
    static List<Session> sessions = [];
    static string store = "";

    public static void Map(WebApplication app, string data)
    {
        store = Path.Combine(data, "sessions.json");
        try { sessions = JsonSerializer.Deserialize<List<Session>>(File.ReadAllText(store), Json) ?? []; } catch { }
        var users = Path.Combine(data, "users.json");

        app.MapPost("/auth/v1/sign-in", async (HttpRequest req) =>
        {
            var body = await Body(req);
            var (email, password) = (Str(body?["email"]), Str(body?["password"]));
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                return Error(400, "Email and password are required");
            var user = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(users), Json)!
                .FirstOrDefault(u => u.Email.Equals(email.Trim(), StringComparison.OrdinalIgnoreCase) && u.Password == password);
            if (user is null) return Error(401, "Invalid email or password");
            var hours = user.SessionHours ?? 24 * 7;
            var s = new Session(NewToken(), NewToken(), user.Id, user.Email, hours, DateTime.UtcNow.AddHours(hours));
            Change(() => sessions.Add(s));
            return Results.Json(new { access_token = s.AccessToken, refresh_token = s.RefreshToken, expires_at = Iso(s.ExpiresAt), user = UserOf(s) });
        });

        app.MapPost("/auth/v1/redeem", async (HttpRequest req) =>
        {
            var token = Bearer(req) ?? Str((await Body(req))?["refresh_token"]);
            Session? s = null;
            Change(() =>
            {
                var i = sessions.FindIndex(x => x.RefreshToken == token && x.ExpiresAt > DateTime.UtcNow);
                if (i >= 0) sessions[i] = s = sessions[i] with { AccessToken = NewToken(), ExpiresAt = DateTime.UtcNow.AddHours(sessions[i].Hours) };
            });
            return s is null ? Error(401, "Invalid or expired session")
                : Results.Json(new { expires_at = Iso(s.ExpiresAt), code = s.AccessToken, access_token = s.AccessToken, user = UserOf(s) });
        });

        app.MapGet("/auth/v1/user", (HttpRequest req) =>
        {
            var token = Bearer(req);
            lock (Gate)
                return sessions.FirstOrDefault(x => x.AccessToken == token && x.ExpiresAt > DateTime.UtcNow) is { } s
                    ? Results.Json(UserOf(s)) : Error(401, "Invalid or expired session");
        });

        app.MapPost("/auth/v1/sign-out", (HttpRequest req) =>
        {
            var token = Bearer(req);
            Change(() => sessions.RemoveAll(x => x.AccessToken == token || x.RefreshToken == token));
            return Results.NoContent();
        });
    }

    // Runs a change to the sessions under the lock, dropping expired ones and saving the rest.
    static void Change(Action change)
    {
        lock (Gate)
        {
            change();
            sessions.RemoveAll(x => x.ExpiresAt <= DateTime.UtcNow);
            File.WriteAllText(store, JsonSerializer.Serialize(sessions, Json));
        }
    }

    static async Task<JsonNode?> Body(HttpRequest req)
    {
        try { return await JsonNode.ParseAsync(req.Body); } catch { return null; }
    }

    static string? Str(JsonNode? node) => node is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    static string? Bearer(HttpRequest req) =>
        req.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : null;

    static string NewToken() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
    static string Iso(DateTime utc) => utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
    static object UserOf(Session s) => new { id = s.UserId, email = s.Email };
    static IResult Error(int status, string error) => Results.Json(new { error }, statusCode: status);
}
