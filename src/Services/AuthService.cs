using System;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace ULauncher.Services;

/// <summary>
///     The launcher's signed-in user, over the sign-in service. The session itself is kept by
///     <see cref="Transfer" />: saved at sign-in, redeemed at start, removed at sign-out (<see cref="Actions.TryLogOut" />).
/// </summary>
public class AuthService
{
    public static AuthService Instance { get; } = new();

    public event EventHandler? AuthStateChanged;

    public AuthUser? CurrentUser { get; private set; }
    public string? UserEmail => CurrentUser?.email;
    public bool IsLoggedIn => CurrentUser != null;
    public string? AccessToken { get; private set; }

    /// <summary>
    ///     Restores the session <see cref="Transfer.LoadSessionFiles" /> loaded at start, if the service still knows it.
    /// </summary>
    public async Task InitializeAsync()
    {
        string? token = Globals.CurrentTokenCache?.AccessToken;
        if (string.IsNullOrEmpty(token))
            return;

        var (status, body) = await NetworkAPI.SendAsync(APIEndpoint.User, null, RequestOptions.BearerOverride(token));
        if (status == HttpStatusCode.OK)
            SetUser(JsonSerializer.Deserialize<AuthUser>(body), token);
    }

    /// <summary>
    ///     Signs in and saves the session; returns null when signed in, else why the service refused.
    /// </summary>
    public async Task<string?> SignInAsync(string email, string password)
    {
        var (status, body) = await NetworkAPI.SendAsync(APIEndpoint.SignIn,
            JsonSerializer.Serialize(new { email, password }), new RequestOptions());
        if (status != HttpStatusCode.OK)
            return ErrorOf(body) ?? $"Sign in failed ({(int)status})";

        SignInPayload session = JsonSerializer.Deserialize<SignInPayload>(body)!;
        Transfer.SaveSessionFiles(
            new TokenCache { Version = TokenCacheConstants.LatestTokenCacheVersion, AccessToken = session.access_token },
            new Credentials { user_id = session.user.id, email = session.user.email, refresh_token = session.refresh_token });
        SetUser(session.user, session.access_token);
        return null;
    }

    public async Task LogoutAsync()
    {
        await Task.Run(() => Actions.TryLogOut(this));
        SetUser(null, null);
    }

    private void SetUser(AuthUser? user, string? accessToken)
    {
        CurrentUser = user;
        AccessToken = user is null ? null : accessToken;
        AuthStateChanged?.Invoke(this, EventArgs.Empty);
    }

    private static string? ErrorOf(string body)
    {
        try
        {
            return JsonNode.Parse(body)?["error"]?.GetValue<string>();
        }
        catch (Exception)
        {
            return null;
        }
    }

    private record SignInPayload(string access_token, string refresh_token, DateTime expires_at, AuthUser user);
}

/// <summary>
///     A user as the sign-in service names it.
/// </summary>
public record AuthUser(string id, string email);
