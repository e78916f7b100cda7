/*
 * Restores, saves and removes a signed-in session kept as two JSON files in the data folder.
 * LoadSessionFiles, called from Program.Main before the UI starts, records the folder and takes a
 * token cache of the current version into memory. It then sends the saved refresh token to the
 * redeem-session endpoint; when the returned expiry is at least an hour away, it rewrites both
 * files through SaveSessionFiles. SaveSessionFiles and RemoveSessionFiles always update the
 * in-memory cache, but touch disk only once SessionDir is set.
 */
using System;
using System.IO;
using System.Text.Json;

namespace ULauncher;

/// <summary>
/// System.Text.Json matches property names to JSON keys exactly by default, so these snake_case
/// names are the keys used in the redeem response and in the session file.
/// </summary>
public class RedeemPayload
{
    public DateTime? expires_at { get; set; }
    public string? code { get; set; }
}

public class TokenCache
{
    public int Version { get; set; }
    public string? AccessToken { get; set; }
}

public static class TokenCacheConstants
{
    public const int LatestTokenCacheVersion = 1;
}

public class Credentials
{
    public string? user_id { get; set; }
    public string? email { get; set; }
    public string? refresh_token { get; set; }
}

public static partial class Transfer
{
    /// <summary>
    ///     The data folder the session files were loaded from; sign-in saves them there.
    /// </summary>
    public static string? SessionDir { get; private set; }

    public static void LoadSessionFiles(string dataDir)
    {
        // Set before any file is read, so later saves target this folder even when no session is
        // found or loading returns early.
        SessionDir = dataDir;

        // Load and validate token cache
        string cacheFile = Path.Combine(dataDir, "tokencache.json");
        if (File.Exists(cacheFile))
        {
            try
            {
                // Only version 1 is accepted; other versions are reported and the cache stays
                // unset. A file holding JSON null makes cache null, and the resulting exception is
                // swallowed with the rest.
                TokenCache cache = JsonSerializer.Deserialize<TokenCache>(File.ReadAllText(cacheFile))!;
                if (cache.Version == TokenCacheConstants.LatestTokenCacheVersion)
                {
                    Globals.CurrentTokenCache = cache;
                }
                else
                {
                    Console.WriteLine($"Unsupported token cache version: {cache.Version}");
                }
            }
            catch (Exception)
            {
            }
        }

        // Load and validate local session
        string sessionFile = Path.Combine(dataDir, "localSessionCache.json");
        if (File.Exists(sessionFile))
        {
            string sessionData = File.ReadAllText(sessionFile);
            Credentials? savedCreds = null;
            try
            {
                savedCreds = JsonSerializer.Deserialize<Credentials>(sessionData);
            }
            catch (JsonException)
            {
            }
            if (savedCreds is null)
            {
                Console.WriteLine("Error reading session file");
                return;
            }

            if (string.IsNullOrEmpty(savedCreds.refresh_token))
            {
                Console.WriteLine("No session file found");
                return;
            }

            // Only onSuccess sets these locals. Unless it has run by the time the check below
            // executes, expiresAt stays null and nothing further happens.
            DateTime? expiresAt = null;
            string? accessToken = null;
            NetworkAPI.CallAPI(APIEndpoint.RedeemSession, true,
                body: JsonSerializer.Serialize(savedCreds),
                options:
                RequestOptions.BearerOverride(savedCreds.refresh_token),
                onSuccess: (body) =>
                {
                    try
                    {
                        RedeemPayload? payload = JsonSerializer.Deserialize<RedeemPayload>(body);
                        expiresAt = payload?.expires_at;
                        accessToken = payload?.code;
                    }
                    catch
                    {
                    }
                });

            if (expiresAt is not null)
            {
                TimeSpan remainingTime = expiresAt.Value - DateTime.UtcNow;
                // Less than an hour left counts as expired. With expires_at 30 minutes ahead, the
                // difference is 0.5 h and the user is logged out. With 3 days ahead, both files
                // are rewritten with the new token.
                if (expiresAt.Value - DateTime.UtcNow < TimeSpan.FromHours(1))
                {
                    Actions.TryLogOut(null);
                    Console.WriteLine($"Current Token Cache Expired: {remainingTime.TotalSeconds}");
                    return;
                }

                SaveSessionFiles(new TokenCache { Version = TokenCacheConstants.LatestTokenCacheVersion, AccessToken = accessToken }, savedCreds);
                Console.WriteLine($"{savedCreds.email}'s auth token found in memory.\n" +
                                  $"Expiring in {remainingTime.TotalDays} days");
            }
        }
    }

    /// <summary>
    ///     Keeps a signed-in session: the token cache in memory, both files in the data folder.
    /// </summary>
    public static void SaveSessionFiles(TokenCache cache, Credentials creds)
    {
        // The in-memory cache is replaced even when SessionDir is null, so the session holds for
        // this run without reaching disk.
        Globals.CurrentTokenCache = cache;
        if (SessionDir is null)
            return;
        File.WriteAllText(Path.Combine(SessionDir, "tokencache.json"), JsonSerializer.Serialize(cache));
        File.WriteAllText(Path.Combine(SessionDir, "localSessionCache.json"), JsonSerializer.Serialize(creds));
    }

    /// <summary>
    ///     Forgets the session in memory and removes its files; returns the credentials they held.
    /// </summary>
    public static Credentials? RemoveSessionFiles()
    {
        Globals.CurrentTokenCache = null;
        if (SessionDir is null)
            return null;
        string sessionFile = Path.Combine(SessionDir, "localSessionCache.json");
        Credentials? savedCreds = null;
        try
        {
            // A missing or unreadable file leaves savedCreds null. The exception is discarded so
            // the deletes below still run.
            savedCreds = JsonSerializer.Deserialize<Credentials>(File.ReadAllText(sessionFile));
        }
        catch (Exception)
        {
        }

        // File.Delete does not throw for a file that does not exist, so removing a session that
        // was never saved still completes.
        File.Delete(sessionFile);
        File.Delete(Path.Combine(SessionDir, "tokencache.json"));
        return savedCreds;
    }
}
