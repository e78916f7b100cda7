/*
 * Static helpers for the launcher. One reads a game's last-played time and duration from
 * lastplayed.json in the app data folder. One extracts an executable's icon as a PNG image and
 * also writes it to disk. One builds per-version paths under the game versions folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using ULauncher.Extensions;
using ULauncher.Models;

namespace ULauncher
{
    public static class ApplicationManager
    {
        public static async Task<(DateTime?, string?)> GetLastPlayedInfo(string gameName)
        {
            string path = Path.Combine(Config.AppDataFolder, "lastplayed.json");
            // A missing file, a read or parse failure swallowed by the empty catch, or an absent
            // gameName all yield (null, null).
            if (!File.Exists(path)) return (null, null);

            try
            {
                string json = await File.ReadAllTextAsync(path);
                var root = JsonSerializer.Deserialize<Dictionary<string, LastPlayedEntry>>(json);

                if (root != null && root.TryGetValue(gameName, out var entry))
                {
                    string? formattedDuration = null;
                    // For example, 5400 seconds gives 1.5 hours and "1h 30m", while 1800 seconds
                    // gives "30m". Under 60 seconds gives "0m", and zero or less leaves the
                    // duration null.
                    if (entry.duration > 0)
                    {
                        var timeSpan = TimeSpan.FromSeconds(entry.duration);
                        if (timeSpan.TotalHours >= 1)
                            formattedDuration = $"{(int)timeSpan.TotalHours}h {timeSpan.Minutes}m";
                        else
                            formattedDuration = $"{timeSpan.Minutes}m";
                    }

                    return (entry.timestamp.ToLocalTime(), formattedDuration);
                }
            }
            catch { }
            return (null, null);
        }

        public static Image ExtractThumbnail(string executablePath)
        {
            using (Icon icon = Icon.ExtractAssociatedIcon(executablePath))
            using (Bitmap bitmap = icon.ToBitmap())
            {
                var stream = new MemoryStream();
                try
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    // This writes a second copy as Logo.png in a folder named after the
                    // executable's file name without extension. A failure in either save only
                    // triggers Debug.Fail and is not rethrown.
                    bitmap.Save(Data.GameVersionsFolder + $"\\{Path.GetFileNameWithoutExtension(executablePath)}\\Logo.png");
                }
                catch (Exception ex)
                {
                    Debug.Fail(ex.Message);
                }

                stream.Position = 0; // read the saved PNG back from its start
                return Image.FromStream(stream, false);
            }
        }

        /// <summary>
        /// Only composes a path without touching the disk. For example, Game.exe, version 3 and
        /// attribute a give GameVersionsFolder\Game\version_3\a.
        /// </summary>
        public static string GetAssemblyInfo(string gameExe, int gameVersion, string attribute)
        {
            string gameSavesPath = Path.Combine(Data.GameVersionsFolder, Path.GetFileNameWithoutExtension(gameExe));
            return Path.Combine(gameSavesPath, $"version_{gameVersion}\\{attribute}");
        }
    }
}
