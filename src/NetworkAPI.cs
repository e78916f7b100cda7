using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using ULauncher.Services;

namespace ULauncher;

public enum APIEndpoint
{
    SignIn,
    RedeemSession,
    User,
    SignOut,
    Releases,
}

public class RequestOptions
{
    public string? Bearer { get; init; }

    public static RequestOptions BearerOverride(string? token) => new() { Bearer = token };
}

/// <summary>
///     The launcher's calls to its sign-in service.
/// </summary>
public static class NetworkAPI
{
    private static readonly HttpClient Client = new();

    private static string AuthBaseUrl => RemoteServer.Rebase("https://api.vendor.example/auth/v1");

    private static string Url(APIEndpoint endpoint) => endpoint switch
    {
        APIEndpoint.SignIn => $"{AuthBaseUrl}/sign-in",
        APIEndpoint.RedeemSession => $"{AuthBaseUrl}/redeem",
        APIEndpoint.User => $"{AuthBaseUrl}/user",
        APIEndpoint.SignOut => $"{AuthBaseUrl}/sign-out",
        APIEndpoint.Releases => RemoteServer.Rebase("https://api.vendor.example/api/v1/launcher/releases"),
        _ => throw new ArgumentOutOfRangeException(nameof(endpoint), endpoint, "No address for this endpoint"),
    };

    /// <summary>
    ///     Sends a request to the endpoint (POST with a JSON body, GET without) and returns the answer.
    /// </summary>
    public static async Task<(HttpStatusCode Status, string Body)> SendAsync(APIEndpoint endpoint, string? body, RequestOptions options)
    {
        using HttpRequestMessage request = new(body is null ? HttpMethod.Get : HttpMethod.Post, Url(endpoint));
        if (body is not null)
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");
        if (options.Bearer is not null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", options.Bearer);

        using HttpResponseMessage response = await Client.SendAsync(request).ConfigureAwait(false);
        return (response.StatusCode, await response.Content.ReadAsStringAsync().ConfigureAwait(false));
    }

    /// <summary>
    ///     POSTs body to the endpoint (GETs it without one) and calls onSuccess with the answer of a 2xx; with wait,
    ///     returns when done.
    /// </summary>
    public static void CallAPI(APIEndpoint endpoint, bool wait, string? body, RequestOptions options, Action<string> onSuccess)
    {
        Task call = Task.Run(async () =>
        {
            try
            {
                var (status, answer) = await SendAsync(endpoint, body, options).ConfigureAwait(false);
                if ((int)status is >= 200 and < 300)
                    onSuccess(answer);
                else
                    Console.WriteLine($"{endpoint} refused: {(int)status} {answer}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{endpoint} failed: {ex.Message}");
            }
        });
        if (wait)
            call.Wait();
    }
}

/// <summary>
///     A plain request to one of the launcher's endpoints, through <see cref="NetworkAPI" />.
/// </summary>
public class Http
{
    /// <summary>
    ///     GETs the endpoint and calls onSuccess with the answer of a 2xx.
    /// </summary>
    public void SendRequest(APIEndpoint endpoint, Action<string> onSuccess) =>
        NetworkAPI.CallAPI(endpoint, false, body: null, options: new RequestOptions(), onSuccess: onSuccess);
}
