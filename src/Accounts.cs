using System;
using System.Linq;

namespace ULauncher;

public static partial class Actions
{
    /// <summary>
    ///     Ends the saved session: the sign-in service forgets it and its files leave the data folder.
    /// </summary>
    public static void TryLogOut(object? sender)
    {
        // Session files are removed first, so the local sign-in ends even when no sign-out call
        // follows or that call fails.
        Credentials? savedCreds = Transfer.RemoveSessionFiles();
        // Without a refresh token there is nothing for the service to revoke.
        if (!string.IsNullOrEmpty(savedCreds?.refresh_token))
        {
            NetworkAPI.CallAPI(APIEndpoint.SignOut, true,
                body: "{}",
                options: RequestOptions.BearerOverride(savedCreds.refresh_token),
                onSuccess: _ => { });
        }

        Console.WriteLine("Signed out");
    }

    public static class Accounts
    {
        /// <summary>
        ///     The account arguments of the command line: --logout ends the saved session before the launcher starts.
        /// </summary>
        public static void HandleArgs(string[] args)
        {
            if (args.Contains("--logout"))
                TryLogOut(null);
        }
    }
}
