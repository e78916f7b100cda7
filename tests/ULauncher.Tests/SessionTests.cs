/*
 * Runs the sign-in flow against a Loopback server whose Answer method plays the sign-in service
 * and keeps the current access and refresh tokens in fields. Each test gets a fresh temporary data
 * folder and points the server setting at the loopback URL, and the constructor calls Restart to
 * load the session files as the program does at start. Dispose puts the setting back, clears the
 * global token cache and deletes the folder. Tests sign in, cut or replace the saved files or move
 * the session end, call Restart, and then check the login state, the files left and the requests
 * the server saw.
 */
using System.Net;
using Avalonia.Headless.XUnit;
using ULauncher.Services;
using ULauncher.ViewModels;

namespace ULauncher.Tests;

/// <summary>
///     Sign in and out, and the session kept in the data folder (J6), against a loopback sign-in service.
/// </summary>
[Collection("Process state")]
public sealed class SessionTests : IDisposable
{
    private const string User = """{"id":"u1","email":"player@example.com"}""";
    /// <summary>
    /// xUnit builds a new instance for each test, so each test has its own folder.
    /// </summary>
    private readonly string _dataDir = Directory.CreateTempSubdirectory("ulauncher-session-").FullName;
    /// <summary>
    /// Read before the constructor overwrites it, so Dispose can restore it.
    /// </summary>
    private readonly string? _server = Environment.GetEnvironmentVariable(RemoteServer.SettingName);
    private readonly Loopback _service;
    /// <summary>
    /// Sent as expires_at in every token response; a test can move it so that later responses
    /// report a session near its end.
    /// </summary>
    private DateTime _sessionEnds = DateTime.UtcNow.AddDays(7);
    private string _access = "", _refresh = "";

    public SessionTests()
    {
        _service = new Loopback(Answer);
        Environment.SetEnvironmentVariable(RemoteServer.SettingName, _service.Url);
        Restart();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable(RemoteServer.SettingName, _server);
        Globals.CurrentTokenCache = null;
        _service.Dispose();
        Directory.Delete(_dataDir, true);
    }

    // The program's start: a new process has no token cache until LoadSessionFiles reads the data folder.
    private void Restart()
    {
        Globals.CurrentTokenCache = null;
        Transfer.LoadSessionFiles(_dataDir);
    }

    // The sign-in service's contract (stubs/ServiceStandIn/Auth.cs) for player@example.com / secret123.
    private (int, byte[]) Answer(HttpListenerRequest request)
    {
        string body = new StreamReader(request.InputStream).ReadToEnd();
        string? bearer = request.Headers["Authorization"]?["Bearer ".Length..];
        // Formatted as UTC with a literal Z, in the same form in every response that carries it.
        string expires = _sessionEnds.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
        switch (request.Url!.AbsolutePath)
        {
            // Only the test user with the right password gets tokens; every other sign-in falls
            // through to the unguarded case below and gets 401.
            case "/auth/v1/sign-in" when body.Contains("\"email\":\"player@example.com\"") && body.Contains("\"password\":\"secret123\""):
                (_access, _refresh) = ("access-1", "refresh-1");
                return (200, Loopback.Text($$"""{"access_token":"access-1","refresh_token":"refresh-1","expires_at":"{{expires}}","user":{{User}}}"""));
            case "/auth/v1/sign-in":
                return (401, Loopback.Text("""{"error":"Invalid email or password"}"""));
            // Redeem needs the current refresh token and issues access-2 while keeping the refresh
            // token, which is why a restored session ends up with access-2.
            case "/auth/v1/redeem" when bearer == _refresh:
                _access = "access-2";
                return (200, Loopback.Text($$"""{"expires_at":"{{expires}}","code":"access-2","access_token":"access-2","user":{{User}}}"""));
            // Only the latest access token is accepted here, so after a redeem access-1 is
            // refused.
            case "/auth/v1/user" when bearer == _access:
                return (200, Loopback.Text(User));
            // Clears both tokens, so any later redeem or user request falls to the 401 default.
            case "/auth/v1/sign-out":
                (_access, _refresh) = ("", "");
                return (204, []);
            default:
                return (401, Loopback.Text("""{"error":"Invalid or expired session"}"""));
        }
    }

    [AvaloniaFact]
    public async Task Sign_in_from_the_banner_and_sign_out_from_settings()
    {
        var main = new MainWindowViewModel();
        // With no saved session the login overlay starts visible.
        Assert.True(main.IsLoginOverlayVisible);

        main.NavigateToLoginCommand.Execute(null);
        var login = Assert.IsType<LoginViewModel>(main.CurrentPage);
        login.Email = "player@example.com";
        login.Password = "secret123";
        await login.SignInCommand.ExecuteAsync(null);

        Assert.IsType<GamesViewModel>(main.CurrentPage);
        Assert.False(main.IsLoginOverlayVisible);
        // A sign-in writes both session files; the names are sorted so the check does not depend
        // on directory order.
        Assert.Equal(["localSessionCache.json", "tokencache.json"], Directory.GetFiles(_dataDir).Select(Path.GetFileName).Order());
        var settings = new SettingsViewModel();
        Assert.True(settings.IsActuallySignedIn);
        Assert.Equal("player@example.com", settings.UserEmail);

        await settings.SignOutCommand.ExecuteAsync(null);
        Assert.False(settings.IsActuallySignedIn);
        Assert.Equal("Guest (Not Signed In)", settings.UserEmail);
        // Signing out deletes both files, and the cleared refresh token shows the service received
        // the sign-out.
        Assert.Empty(Directory.GetFiles(_dataDir));
        Assert.Equal("", _refresh);
    }

    [Fact]
    public async Task A_restart_restores_the_saved_session()
    {
        // A successful SignInAsync returns null.
        Assert.Null(await new AuthService().SignInAsync("player@example.com", "secret123"));

        Restart();
        var restarted = new AuthService();
        await restarted.InitializeAsync();

        Assert.True(restarted.IsLoggedIn);
        Assert.Equal("player@example.com", restarted.UserEmail);
        // The restored session went through redeem, so it holds the second access token.
        Assert.Equal("access-2", restarted.AccessToken);
    }

    [Theory]
    [InlineData("", "secret123", "Please enter your email and password.")]
    [InlineData("player@example.com", "wrong", "Invalid email or password")]
    public async Task A_sign_in_without_an_email_or_with_a_wrong_password_says_so(string email, string password, string message)
    {
        var login = new LoginViewModel { Email = email, Password = password };
        bool succeeded = false;
        login.LoginSuccessful += (_, _) => succeeded = true;

        await login.SignInCommand.ExecuteAsync(null);

        Assert.Equal(message, login.ErrorMessage);
        Assert.False(succeeded);
        Assert.False(AuthService.Instance.IsLoggedIn);
        // A rejected or incomplete sign-in leaves the data folder empty.
        Assert.Empty(Directory.GetFiles(_dataDir));
    }

    [Fact]
    public async Task A_truncated_session_file_starts_signed_out()
    {
        await new AuthService().SignInAsync("player@example.com", "secret123");
        var sessionFile = Path.Combine(_dataDir, "localSessionCache.json");
        // Keeps only the first 20 characters, so the session file no longer parses; the token
        // cache is removed as well.
        File.WriteAllText(sessionFile, File.ReadAllText(sessionFile)[..20]);
        File.Delete(Path.Combine(_dataDir, "tokencache.json"));

        Restart();

        Assert.Null(Globals.CurrentTokenCache);
        // An unreadable session leaves the cache empty and sends no redeem request.
        Assert.DoesNotContain("POST /auth/v1/redeem", _service.Requests);
    }

    [Fact]
    public async Task A_session_ending_within_the_hour_is_signed_out_at_start()
    {
        await new AuthService().SignInAsync("player@example.com", "secret123");
        // Responses sent from here on report an end 30 minutes away, and the restart must then
        // sign out, emptying the folder and calling sign-out.
        _sessionEnds = DateTime.UtcNow.AddMinutes(30);

        Restart();
        var restarted = new AuthService();
        await restarted.InitializeAsync();

        Assert.False(restarted.IsLoggedIn);
        Assert.Empty(Directory.GetFiles(_dataDir));
        Assert.Contains("POST /auth/v1/sign-out", _service.Requests);
    }

    [Theory]
    [InlineData(TokenCacheConstants.LatestTokenCacheVersion, true)]
    [InlineData(TokenCacheConstants.LatestTokenCacheVersion + 1, false)]
    public async Task Only_the_supported_token_cache_version_is_used(int version, bool signedIn)
    {
        // The server accepts the token written below, so only the version decides whether the
        // session is used.
        _access = "access-1";
        // A cache holding just a version and an access token, with no refresh token.
        File.WriteAllText(Path.Combine(_dataDir, "tokencache.json"), $$"""{"Version":{{version}},"AccessToken":"access-1"}""");

        Restart();
        var restarted = new AuthService();
        await restarted.InitializeAsync();

        Assert.Equal(signedIn, restarted.IsLoggedIn);
    }
}
