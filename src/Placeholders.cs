// TODO: temporary compile placeholders, each replaced by its issue.
using System;
using System.Threading.Tasks;
using ULauncher.NamedPipeClient;

namespace ULauncher
{
    public class TokenCache { public int Version { get; set; } }
    public static class TokenCacheConstants { public const int LatestTokenCacheVersion = 1; }
    public static class Globals { public static TokenCache? CurrentTokenCache { get; set; } }
    public enum APIEndpoint { RedeemSession, Releases }
    public class RequestOptions { public static RequestOptions BearerOverride(string? token) => new(); }
    public static class NetworkAPI { public static void CallAPI(APIEndpoint endpoint, bool wait, string body, RequestOptions options, Action<string> onSuccess) { } }
    public static partial class Actions
    {
        public static void TryLogOut(object? sender) { }
        public static class Accounts { public static void HandleArgs(string[] args) { } }
    }
}

namespace ULauncher.Services
{
    public class AuthService
    {
        public static AuthService Instance { get; } = new();
        public event EventHandler? AuthStateChanged;
        public object? CurrentUser { get; private set; }
        public string? UserEmail { get; private set; }
        public bool IsLoggedIn => CurrentUser != null;
        public string? AccessToken { get; private set; }
        public Task InitializeAsync() => Task.CompletedTask;
        public Task LogoutAsync() { AuthStateChanged?.Invoke(this, EventArgs.Empty); return Task.CompletedTask; }
    }
}

namespace ULauncher.ViewModels
{
    public partial class LoginViewModel : ViewModelBase
    {
        public event EventHandler? LoginSuccessful;
        public event EventHandler? NavigateBackRequested;
        public void Back() { LoginSuccessful?.Invoke(this, EventArgs.Empty); NavigateBackRequested?.Invoke(this, EventArgs.Empty); }
    }
}
