using System;
using System.IO;
using System.Text.Json;

namespace ULauncher;

public class RedeemPayload
{
    public DateTime? expires_at { get; set; }
    public string? code { get; set; }
}

public class Credentials
{
    public string? user_id { get; set; }
    public string? email { get; set; }
    public string? refresh_token { get; set; }
}

public static partial class Transfer
{
    public static void LoadSessionFiles(string dataDir)
    {
        // Load and validate token cache
        string cacheFile = Path.Combine(dataDir, "tokencache.json");
        if (File.Exists(cacheFile))
        {
            try
            {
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
            Credentials? savedCreds = JsonSerializer.Deserialize<Credentials>(sessionData);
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

            DateTime? expiresAt = null;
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
                    }
                    catch
                    {
                    }
                });

            if (expiresAt is not null)
            {
                TimeSpan remainingTime = expiresAt.Value - DateTime.UtcNow;
                if (expiresAt.Value - DateTime.UtcNow < TimeSpan.FromHours(1))
                {
                    Actions.TryLogOut(null);
                    Console.WriteLine($"Current Token Cache Expired: {remainingTime.TotalSeconds}");
                    return;
                }

                Console.WriteLine($"{savedCreds.email}'s auth token found in memory.\n" +
                                  $"Expiring in {remainingTime.TotalDays} days");
            }
        }
    }
}
