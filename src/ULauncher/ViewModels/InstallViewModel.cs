using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ULauncher.Models;
using ULauncher.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ULauncher.ViewModels;

public partial class InstallViewModel : ViewModelBase
{
    /// <summary>
    /// Fires when a game has been successfully added and the UI should navigate to Games view.
    /// </summary>
    public event EventHandler? NavigateToGamesRequested;
    
    /// <summary>
    /// One client is shared by every instance and by both the support API and the Store calls. The
    /// User-Agent header is added once, in the static constructor.
    /// </summary>
    private static readonly HttpClient HttpClient = new HttpClient();
    /// <summary>
    /// Read through a property, so RemoteServer.Rebase runs again on every access rather than once.
    /// </summary>
    private static string ApiBaseUrl => RemoteServer.Rebase("https://api.gamesupport.example/api/v1");
    /// <summary>
    /// The same file is read to hide already managed games and written when a game is added. Both
    /// paths use this value.
    /// </summary>
    private static readonly string ManagedGamesPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "UHub",
        "managed_games.json");

    [ObservableProperty]
    private ObservableCollection<Game> _discoveredGames = new();

    [ObservableProperty]
    private Game? _selectedGame;

    [ObservableProperty]
    private bool _isLoading = false;

    [ObservableProperty]
    private string _statusMessage = "Ready to scan for games.";

    [ObservableProperty]
    private bool _hasGames = false;

    [ObservableProperty]
    private bool _isInstalling = false;

    /// <summary>
    /// Toggling the filter also raises a change for FilteredGames, so the bound list re-queries.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FilteredGames))]
    private bool _showOnlySupportedGames = false;

    // Cache for discovered games to speed up subsequent scans
    private static List<Game>? _cachedGames = null;
    /// <summary>
    /// Compared against Game.InstallDir. The comparison ignores case, so the same folder written
    /// with different casing still counts as managed.
    /// </summary>
    private HashSet<string> _managedGamePaths = new(StringComparer.OrdinalIgnoreCase);
    public IEnumerable<Game> FilteredGames
    {
        // Lazy query: every enumeration re-runs both filters against the current set and
        // collection. Counting it twice enumerates it twice.
        get
        {
            // Always hide games already managed by the launcher
            var result = DiscoveredGames.Where(g => !_managedGamePaths.Contains(g.InstallDir));
            if (ShowOnlySupportedGames)
            {
                result = result.Where(g => g.IsSupported);
            }
            return result;
        }
    }

    static InstallViewModel()
    {
        HttpClient.DefaultRequestHeaders.Add("User-Agent", "USuite-Launcher/1.0");
    }

    public InstallViewModel()
    {
        // Every Add or Clear raises one FilteredGames notification, so a scan that adds n games
        // raises n of them.
        DiscoveredGames.CollectionChanged += (_, _) => OnPropertyChanged(nameof(FilteredGames));
        // The task is discarded. Scan errors are caught inside LoadGamesAsync, apart from the
        // cached branch, which runs outside its try block.
        _ = LoadGamesAsync(forceRefresh: false);
    }

    // Internal class for manifest info - Simple POCO class
    private class AppManifestInfo
    {
        public string AppId { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string InstallDir { get; set; } = string.Empty;
        public string InstallDirName { get; set; } = string.Empty;
        public List<string> DlcAppIds { get; set; } = new();
        public List<string> SharedDepotAppIds { get; set; } = new();
    }

    // Internal class for metadata
    private class AppMetadata
    {
        public string AppId { get; set; } = string.Empty;
        public string? Name { get; set; }
        public string? HeaderImageUrl { get; set; }
        public List<string> StoreDlcAppIds { get; set; } = new();
        /// <summary>
        /// If this AppId is a DLC that belongs to a base game, this is the base game's AppId.
        /// </summary>
        public string? FullGameAppId { get; set; }
    }


    #region Scan for Games

    [RelayCommand]
    private async Task ScanForGamesAsync()
    {
        await LoadGamesAsync(forceRefresh: true);
    }

    private async Task LoadGamesAsync(bool forceRefresh)
    {
        // AddManualGameAsync also sets IsLoading, so a scan requested while a manual add runs
        // returns without doing anything.
        if (IsLoading) return; // Prevent concurrent scans

        // Clear cache if forcing refresh
        if (forceRefresh)
        {
            // The cache is static, so a forced refresh also discards results cached by any other
            // instance.
            _cachedGames = null;
        }

        IsLoading = true;
        StatusMessage = forceRefresh ? "Scanning Steam libraries..." : "Checking cache...";
        DiscoveredGames.Clear();

        // Load managed games to exclude already installed ones (an unreadable library hides none; adding to it reports the error)
        List<ManagedGame> managedGames;
        // LoadManagedGamesAsync rethrows on an unreadable file. Here that is treated as nothing
        // managed.
        try { managedGames = await LoadManagedGamesAsync(); }
        catch (Exception) { managedGames = new List<ManagedGame>(); }
        // Rebuilt from disk on every load. Paths added in memory by an add survive only because
        // the add saved them first.
        _managedGamePaths = new HashSet<string>(managedGames.Select(g => g.FilePath), StringComparer.OrdinalIgnoreCase);
        OnPropertyChanged(nameof(FilteredGames));

        // Return cached results instantly if available and not forcing refresh
        if (!forceRefresh && _cachedGames != null)
        {
            foreach (var game in _cachedGames)
            {
                DiscoveredGames.Add(game);
            }
            // Both counts come from FilteredGames, so managed games are excluded. With
            // ShowOnlySupportedGames on, the two counts are equal.
            int supportedCount = FilteredGames.Count(g => g.IsSupported);
            int visibleCount = FilteredGames.Count();
            HasGames = visibleCount > 0;
            StatusMessage = $"Found {visibleCount} Unreal Engine games ({supportedCount} supported) [Cached].";
            IsLoading = false;
            return;
        }

        FileLoggerService.LogSection("GAME SCAN STARTED");
        FileLoggerService.LogInfo($"Log file: {FileLoggerService.CurrentLogPath}");
        FileLoggerService.LogInfo($"OS: {Environment.OSVersion}");
        FileLoggerService.LogInfo($".NET: {Environment.Version}");
        FileLoggerService.LogInfo($"Machine: {Environment.MachineName}");
        FileLoggerService.LogInfo($"User: {Environment.UserName}");

        try
        {
            // === PHASE 1: Discover Steam libraries and UE game paths ===
            FileLoggerService.LogSection("PHASE 1: STEAM LIBRARY DISCOVERY");
            var steamLibraries = await GetSteamLibraryPathsAsync();
            FileLoggerService.LogInfo($"Found {steamLibraries.Count} Steam library path(s):");
            foreach (var lib in steamLibraries)
                FileLoggerService.LogInfo($"  Library: {lib} (exists: {Directory.Exists(lib)})");

            var games = new List<Game>();
            FileLoggerService.LogSection("PHASE 1b: MANIFEST PARSING & ENGINE FINGERPRINTING");

            // Each entry pairs the chosen base manifest with the UE game roots found under its
            // install folder.
            var manifestInfos = new List<(AppManifestInfo, List<string>)>();
            var allCandidateAppIds = new HashSet<string>();

            // Track manifests by their installdir for cross-manifest merging
            // This is critical for games where multiple AppIDs share the same root folder
            var installDirIndex = new Dictionary<string, List<AppManifestInfo>>(StringComparer.OrdinalIgnoreCase);

            // First pass: parse all manifests and index by installdir
            foreach (var library in steamLibraries)
            {
                // Each library keeps its manifests in a steamapps folder. A library without one is
                // skipped with a warning.
                var steamAppsPath = Path.Combine(library, "steamapps");
                if (!Directory.Exists(steamAppsPath))
                {
                    FileLoggerService.LogWarning($"steamapps folder not found at: {steamAppsPath}");
                    continue;
                }

                var appManifestFiles = Directory.GetFiles(steamAppsPath, "appmanifest_*.acf");
                StatusMessage = $"Scanning {appManifestFiles.Length} Steam apps in {library}...";
                FileLoggerService.LogInfo($"Found {appManifestFiles.Length} app manifests in {steamAppsPath}");

                // Collect all manifests for this library first
                var libraryManifests = new List<AppManifestInfo>();
                foreach (var manifestPath in appManifestFiles)
                {
                    try
                    {
                        var manifestInfo = await ParseManifestInfoAsync(manifestPath, steamAppsPath);
                        if (manifestInfo != null)
                        {
                            libraryManifests.Add(manifestInfo);
                            
                            // Index by installdir name for reliable cross-manifest lookup
                            if (!string.IsNullOrEmpty(manifestInfo.InstallDirName))
                            {
                                // The index lives outside the library loop and is keyed by the
                                // relative folder name. Manifests with the same installdir in
                                // different libraries therefore land in one sibling list.
                                if (!installDirIndex.TryGetValue(manifestInfo.InstallDirName, out var list))
                                {
                                    list = new List<AppManifestInfo>();
                                    installDirIndex[manifestInfo.InstallDirName] = list;
                                }
                                list.Add(manifestInfo);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        FileLoggerService.LogError($"Error parsing manifest {manifestPath}", ex);
                    }
                }

                // Log manifests that share the same installdir (for diagnostic purposes)
                foreach (var kvp in installDirIndex.Where(x => x.Value.Count > 1))
                {
                    FileLoggerService.LogInfo($"  InstallDir '{kvp.Key}' shared by {kvp.Value.Count} manifests: [{string.Join(", ", kvp.Value.Select(m => m.AppId + ":" + m.Name))}]");
                }

                // Second pass: deduplicate games that share the same installdir
                // Steam creates separate manifests per DLC, but they all share the same installdir
                // We only process each unique installdir ONCE, keeping the base game's manifest info
                var processedInstallDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                // Runs per library once that library's manifests are indexed. A sibling list here
                // holds manifests from this library and from earlier ones, but not from later
                // ones.
                foreach (var manifestInfo in libraryManifests)
                {
                    try
                    {
                        // A manifest whose folder is missing, for example an uninstalled or moving
                        // app, is skipped without logging.
                        if (!Directory.Exists(manifestInfo.InstallDir))
                            continue;

                        // Skip if we've already processed this installdir (same game, different DLC manifest)
                        if (processedInstallDirs.Contains(manifestInfo.InstallDir))
                            continue;

                        // Search the install dir for Unreal Engine game roots
                        var ueGamePaths = await FindAllUEGamePathsAsync(manifestInfo.InstallDir);
                        // A folder with no UE root is not added to processedInstallDirs, so every
                        // sibling manifest for it searches the folder again.
                        if (ueGamePaths.Any())
                        {
                            // Check if we already have an entry for this exact installdir (from another manifest)
                            var existingEntry = manifestInfos.FirstOrDefault(m => 
                                m.Item1.InstallDir.Equals(manifestInfo.InstallDir, StringComparison.OrdinalIgnoreCase));
                            
                            // FirstOrDefault on a tuple list returns a default tuple when nothing
                            // matches, so a null Item1 means no existing entry. The check compares
                            // full paths, so it also catches the same folder reached from an
                            // earlier library.
                            if (existingEntry.Item1 != null)
                            {
                                FileLoggerService.LogInfo($"  ⊘ Skipping duplicate installdir for {manifestInfo.Name} (AppID: {manifestInfo.AppId}), already tracked");
                                processedInstallDirs.Add(manifestInfo.InstallDir);
                                continue;
                            }

                            // Check if this installdir also has other manifests (e.g., base game + DLC)
                            // This happens when multiple Steam AppIDs share the same installdir
                            // We need to pick the BASE game manifest, not a DLC one
                            var baseManifest = manifestInfo;
                            // With several manifests on one folder, the base is the one no sibling
                            // lists as DLC or shared depot. For example, if A lists B as DLC and B
                            // lists nothing, then allDlcIds is {B} and A is chosen.
                            if (installDirIndex.TryGetValue(manifestInfo.InstallDirName, out var siblingManifests) && siblingManifests.Count > 1)
                            {
                                // Build a set of all AppIds that are listed as DLC in ANY of the sibling manifests
                                // The base game's AppId should NOT be in this set
                                var allDlcIds = new HashSet<string>();
                                foreach (var sibling in siblingManifests)
                                {
                                    foreach (var dlcId in sibling.DlcAppIds)
                                        allDlcIds.Add(dlcId);
                                    foreach (var sharedId in sibling.SharedDepotAppIds)
                                        allDlcIds.Add(sharedId);
                                }

                                // Find the manifest that is NOT listed as DLC by any sibling (that's the base game)
                                // If all are ambiguous, prefer the one with the most DLCs listed (that's usually the base)
                                var baseCandidate = siblingManifests
                                    .Where(c => !allDlcIds.Contains(c.AppId))
                                    .OrderByDescending(c => c.DlcAppIds.Count) // Base game should have most DLC entries
                                    .FirstOrDefault();

                                // Null when every sibling is listed by another. The current
                                // manifest then stays the base, and no sibling IDs are merged.
                                if (baseCandidate != null)
                                {
                                    baseManifest = baseCandidate;
                                    FileLoggerService.LogInfo($"    Selected base manifest: {baseManifest.Name} (AppID: {baseManifest.AppId}) from {siblingManifests.Count} candidates");
                                    
                                    // Merge DLC lists from all sibling manifests into the base
                                    foreach (var sibling in siblingManifests)
                                    {
                                        // This changes the shared AppManifestInfo object, so the
                                        // merged list is also visible through installDirIndex and
                                        // in later phases.
                                        if (sibling.AppId != baseManifest.AppId && !baseManifest.DlcAppIds.Contains(sibling.AppId))
                                        {
                                            baseManifest.DlcAppIds.Add(sibling.AppId);
                                        }
                                    }
                                }
                            }

                            // Recorded so later manifests for the same folder are skipped at the
                            // check above.
                            processedInstallDirs.Add(baseManifest.InstallDir);

                            FileLoggerService.LogInfo($"  ✓ UE Game: {baseManifest.Name} (AppID: {baseManifest.AppId})");
                            FileLoggerService.LogInfo($"    Install dir: {baseManifest.InstallDir}");
                            FileLoggerService.LogInfo($"    Engine paths found ({ueGamePaths.Count}):");
                            foreach (var p in ueGamePaths)
                                FileLoggerService.LogInfo($"      - {p}");

                            // Merge SharedDepots into DLC list (for games like Skyrim VR)
                            foreach (var sharedId in baseManifest.SharedDepotAppIds)
                            {
                                // Shared-depot app IDs are treated as DLC from here on, so they
                                // are fetched and offered as subfolder matches.
                                if (!baseManifest.DlcAppIds.Contains(sharedId))
                                {
                                    baseManifest.DlcAppIds.Add(sharedId);
                                    FileLoggerService.LogInfo($"    DLC from SharedDepots: AppID {sharedId}");
                                }
                            }

                            if (baseManifest.DlcAppIds.Count > 0)
                                FileLoggerService.LogInfo($"    All DLC AppIDs: [{string.Join(", ", baseManifest.DlcAppIds)}]");

                            // Only base manifests with at least one UE root reach the later
                            // phases.
                            manifestInfos.Add((baseManifest, ueGamePaths));
                            // Covers the base and every DLC ID, so Phase 2 fetches metadata for
                            // all names the subfolder matching may need.
                            allCandidateAppIds.Add(baseManifest.AppId);
                            foreach (var dlcId in baseManifest.DlcAppIds)
                                allCandidateAppIds.Add(dlcId);
                        }
                    }
                    catch (Exception ex)
                    {
                        FileLoggerService.LogError($"Error scanning manifest {manifestInfo.AppId}", ex);
                    }
                }
            }

            FileLoggerService.LogInfo($"Phase 1 complete: {manifestInfos.Count} UE game manifests, {allCandidateAppIds.Count} candidate AppIDs");

            // === PHASE 2: Pre-fetch Steam metadata ===
            FileLoggerService.LogSection("PHASE 2: STEAM METADATA FETCH");
            StatusMessage = $"Fetching metadata for {allCandidateAppIds.Count} apps...";
            
            FileLoggerService.LogInfo($"Fetching metadata for AppIDs: [{string.Join(", ", allCandidateAppIds)}]");
            // The result can hold more IDs than were requested, because DLC IDs listed by the
            // Store are fetched as well. IDs whose fetch failed are simply absent.
            var metadataDict = await PreFetchCandidateMetadataAsync(allCandidateAppIds);
            FileLoggerService.LogInfo($"Successfully fetched metadata for {metadataDict.Count}/{allCandidateAppIds.Count} apps");

            // === PHASE 2b: Enrich DLC lists from Steam metadata ===
            // The Store API `fullgame` field on a DLC tells us it's DLC of a base game.
            // We use this to augment the ACF manifest DLC lists.
            FileLoggerService.LogSection("PHASE 2b: ENRICH DLC LISTS FROM STORE API");
            // DlcAppIds is extended in place, so Phase 3 and Tier 2 see the IDs added from Store
            // data.
            foreach (var (manifestInfo, _) in manifestInfos)
            {
                if (metadataDict.TryGetValue(manifestInfo.AppId, out var baseMeta) && baseMeta.StoreDlcAppIds.Count > 0)
                {
                    foreach (var storeDlcId in baseMeta.StoreDlcAppIds)
                    {
                        // Skips IDs already present and the game's own ID. List.Contains is a
                        // linear scan, which is cheap for DLC lists of this size.
                        if (!manifestInfo.DlcAppIds.Contains(storeDlcId) && storeDlcId != manifestInfo.AppId)
                        {
                            manifestInfo.DlcAppIds.Add(storeDlcId);
                            FileLoggerService.LogInfo($"  DLC from Store API for {manifestInfo.AppId}: AppID {storeDlcId}");
                        }
                    }
                }

                // Also check: for each candidate DLC metadata entry, see if it claims
                // to be DLC of THIS game via its fullgame field
                foreach (var kvp in metadataDict)
                {
                    // Reverse lookup: adds any fetched app whose fullgame field points at this
                    // base, even if the base never listed it.
                    if (kvp.Value.FullGameAppId == manifestInfo.AppId &&
                        !manifestInfo.DlcAppIds.Contains(kvp.Key) &&
                        kvp.Key != manifestInfo.AppId)
                    {
                        manifestInfo.DlcAppIds.Add(kvp.Key);
                        FileLoggerService.LogInfo($"  DLC from fullgame reverse lookup for {manifestInfo.AppId}: {kvp.Key} ({kvp.Value.Name})");
                    }
                }

                if (manifestInfo.DlcAppIds.Count > 0)
                {
                    FileLoggerService.LogInfo($"  Final DLC AppIDs for {manifestInfo.Name}: [{string.Join(", ", manifestInfo.DlcAppIds)}]");
                }
            }

            // === PHASE 3: Smart folder-to-metadata matching ===
            FileLoggerService.LogSection("PHASE 3: GAME OBJECT CREATION & DLC MATCHING");
            StatusMessage = "Matching game folders...";

            foreach (var (manifestInfo, ueGamePaths) in manifestInfos)
            {
                // Build the candidate metadata for THIS base game
                var candidateMetadata = new Dictionary<string, AppMetadata>();
                // Holds only this game's own ID and its DLC IDs, so matching for one game cannot
                // pick another game's metadata.
                if (metadataDict.TryGetValue(manifestInfo.AppId, out var baseMeta))
                    candidateMetadata[manifestInfo.AppId] = baseMeta;
                foreach (var dlcId in manifestInfo.DlcAppIds)
                {
                    if (metadataDict.TryGetValue(dlcId, out var dlcMeta))
                        candidateMetadata[dlcId] = dlcMeta;
                }

                FileLoggerService.LogInfo($"Processing: {manifestInfo.Name} (AppID: {manifestInfo.AppId}), {ueGamePaths.Count} UE path(s), {candidateMetadata.Count} metadata entries");

                // Track which DLC AppIds we've already matched during this pass
                var matchedDlcAppIds = new HashSet<string>();

                // Every UE root becomes one Game. The root folder maps to the base game;
                // subfolders try DLC matching first. matchedDlcAppIds makes each DLC claimable by
                // at most one subfolder of this game.
                foreach (var ueGamePath in ueGamePaths)
                {
                    string? matchedAppId = null;
                    string gameName;
                    string? headerImageUrl = null;

                    // Both strings are built from the same manifest path, so only the install
                    // folder itself compares equal here.
                    bool isSubfolder = !ueGamePath.Equals(manifestInfo.InstallDir, StringComparison.OrdinalIgnoreCase);
                    if (isSubfolder)
                    {
                        var subfolderName = Path.GetFileName(ueGamePath);
                        FileLoggerService.LogInfo($"  Attempting DLC match for subfolder: '{subfolderName}'");

                        var bestDlcMatch = ResolveDlcForSubfolder(
                            subfolderName, manifestInfo, candidateMetadata,
                            installDirIndex, metadataDict, matchedDlcAppIds);

                        if (bestDlcMatch != null)
                        {
                            matchedAppId = bestDlcMatch.AppId;
                            gameName = bestDlcMatch.Name ?? manifestInfo.Name;
                            headerImageUrl = bestDlcMatch.HeaderImageUrl;
                            matchedDlcAppIds.Add(matchedAppId);
                            FileLoggerService.LogInfo($"  → Matched to DLC: {gameName} (AppID: {matchedAppId})");
                        }
                        else
                        {
                            // Fallback to base game
                            matchedAppId = manifestInfo.AppId;
                            // These names are packaged-build output folders, so they take the
                            // plain base name with no suffix.
                            if (subfolderName.Equals("WindowsNoEditor", StringComparison.OrdinalIgnoreCase) ||
                                subfolderName.Equals("Windows", StringComparison.OrdinalIgnoreCase) ||
                                subfolderName.Equals("Win64", StringComparison.OrdinalIgnoreCase))
                            {
                                gameName = manifestInfo.Name;
                            }
                            else
                            {
                                // For example, a subfolder "Extras" of "Game" gives "Game
                                // (Extras)".
                                gameName = $"{manifestInfo.Name} ({subfolderName})";
                            }
                            if (candidateMetadata.TryGetValue(manifestInfo.AppId, out var baseMetaEntry))
                                headerImageUrl = baseMetaEntry.HeaderImageUrl;
                            FileLoggerService.LogInfo($"  → No DLC match, using base: {gameName} (AppID: {matchedAppId})");
                        }
                    }
                    else
                    {
                        // The root entry prefers the Store name over the manifest name when
                        // metadata was fetched.
                        matchedAppId = manifestInfo.AppId;
                        gameName = manifestInfo.Name;
                        if (candidateMetadata.TryGetValue(manifestInfo.AppId, out var rootMeta))
                        {
                            gameName = rootMeta.Name ?? manifestInfo.Name;
                            headerImageUrl = rootMeta.HeaderImageUrl;
                        }
                        FileLoggerService.LogInfo($"  → Root dir game: {gameName} (AppID: {matchedAppId})");
                    }

                    // HasEngineFolder is always true here, because every path came from the
                    // Engine-folder search.
                    var game = new Game
                    {
                        AppId = matchedAppId,
                        Name = gameName,
                        InstallDir = ueGamePath,
                        HasEngineFolder = true,
                        HeaderImageUrl = headerImageUrl
                    };

                    // Read per root, so two roots of one game can report different versions.
                    game.UEVersion = await ExtractUEVersionAsync(ueGamePath);
                    FileLoggerService.LogInfo($"  → UE Version: {game.UEVersion ?? "unknown"}");
                    games.Add(game);
                }
            }

            FileLoggerService.LogInfo($"Phase 3 complete: Created {games.Count} game entries (before dedup)");

            // Deduplicate: keep only one entry per AppId (prefer shortest install path)
            FileLoggerService.LogSection("PHASE 3b: DEDUPLICATION");
            var deduplicated = new List<Game>();
            // Several roots can resolve to one AppId, for example when the base fallback is used
            // twice. For "X" and "X\Sub" with the same AppId, "X" is kept. OrderBy is stable, so
            // on equal lengths the first in scan order wins.
            foreach (var group in games.GroupBy(g => g.AppId))
            {
                if (group.Count() == 1)
                {
                    deduplicated.Add(group.First());
                }
                else
                {
                    var entries = group.ToList();
                    FileLoggerService.LogInfo($"  Duplicate AppId {group.Key}: {entries.Count} entries:");
                    foreach (var e in entries)
                        FileLoggerService.LogInfo($"    - '{e.Name}' at '{e.InstallDir}'");
                    
                    // Keep the one with the shortest install path
                    var best = entries.OrderBy(e => e.InstallDir.Length).First();
                    FileLoggerService.LogInfo($"  → Keeping: '{best.Name}' at '{best.InstallDir}'");
                    deduplicated.Add(best);
                }
            }
            FileLoggerService.LogInfo($"After dedup: {deduplicated.Count} games (removed {games.Count - deduplicated.Count} duplicates)");
            games = deduplicated;

            // === PHASE 4: API support check ===
            FileLoggerService.LogSection("PHASE 4: API SUPPORT CHECK");
            StatusMessage = "Checking API support...";
            
            var appIdSupportCache = new Dictionary<string, bool>();
            // Used only for the log line. The loop below calls the API once per distinct AppId
            // through appIdSupportCache.
            var uniqueAppIds = games.Select(g => g.AppId).Distinct().ToList();
            FileLoggerService.LogInfo($"Checking API support for {uniqueAppIds.Count} unique AppIDs: [{string.Join(", ", uniqueAppIds)}]");
            FileLoggerService.LogInfo($"API base URL: {ApiBaseUrl}");
            
            foreach (var game in games)
            {
                // Games sharing an AppId share one support result.
                if (!appIdSupportCache.TryGetValue(game.AppId, out var isSupported))
                {
                    isSupported = await CheckGameSupportedAsync(game.AppId);
                    appIdSupportCache[game.AppId] = isSupported;
                }
                game.IsSupported = isSupported;
            }

            // === Summary ===
            FileLoggerService.LogSection("SCAN RESULTS SUMMARY");
            foreach (var game in games)
            {
                var status = game.IsSupported ? "✓ SUPPORTED" : "✗ not supported";
                FileLoggerService.LogInfo($"  [{status}] {game.Name} (AppID: {game.AppId}, UE: {game.UEVersion ?? "?"}, Path: {game.InstallDir})");
            }

            // Add all games to observable collection
            foreach (var game in games)
            {
                // Games are added only after every phase is done, so the list stays empty while
                // the scan runs.
                DiscoveredGames.Add(game);
            }

            var supportedCount = FilteredGames.Count(g => g.IsSupported);
            var visibleCount = FilteredGames.Count();
            HasGames = visibleCount > 0;
            FileLoggerService.LogInfo($"TOTAL: {DiscoveredGames.Count} games discovered, {supportedCount} supported, {_managedGamePaths.Count} already managed (hidden)");
            FileLoggerService.LogInfo($"Log saved to: {FileLoggerService.CurrentLogPath}");

            // Cache the results for future scans
            _cachedGames = new List<Game>(DiscoveredGames);

            // The cache was stored just above and only on this path. After a failure it stays
            // null, so the next unforced load scans again.
            StatusMessage = $"Found {visibleCount} Unreal Engine games ({supportedCount} supported).";
        }
        catch (Exception ex)
        {
            FileLoggerService.LogError("Fatal error during scan", ex);
            StatusMessage = $"Error during scan: {ex.Message}";
        }
        finally
        {
            // Also reset on failure. The cached branch resets it itself, because it returns before
            // this try block.
            IsLoading = false;
        }
    }

    /// <summary>
    /// Recursively finds all subdirectories that contain "Engine" folders.
    /// Searches the base directory and subfolders up to a certain depth (max 4) to catch games with nested layouts
    /// and handles detection of other engines via an engine fingerprint check.
    /// </summary>
    private async Task<List<string>> FindAllUEGamePathsAsync(string rootPath)
    {
        return await Task.Run(() =>
        {
            var ueGamePaths = new List<string>();
            // The root is depth 0 and the limit is 4, so folders down to four levels below the
            // install folder are checked.
            FindUEGamePathsRecursive(rootPath, ueGamePaths, 0, 4); // Check root plus up to 4 levels deep
            return ueGamePaths;
        });
    }

    /// <summary>
    /// Recursively searches for directories containing Engine folders.
    /// </summary>
    private void FindUEGamePathsRecursive(string currentPath, List<string> ueGamePaths, int currentDepth, int maxDepth)
    {
        if (currentDepth > maxDepth) return;

        // Only access errors are swallowed. Other IO errors propagate through the awaited Task.Run
        // and are logged by the per-manifest catch in LoadGamesAsync.
        try
        {
            // Check if current directory has an "Engine" folder and is a valid UE engine
            var engineDir = Path.Combine(currentPath, "Engine");
            // A folder with an Engine folder is added and then still searched, so a root and a
            // nested root such as "X\Sub" can both be reported.
            if (Directory.Exists(engineDir) && IsValidUEEngineFolder(engineDir))
            {
                ueGamePaths.Add(currentPath);
                // Keep recursing: nested game folders may also contain their own Engine folder.
            }

            // Recursively check subdirectories
            foreach (var subDir in Directory.GetDirectories(currentPath))
            {
                // The Engine folder is never descended into, along with dot folders and known
                // redistributable or tool folders. This keeps large engine trees out of the walk.
                var subDirName = Path.GetFileName(subDir);
                
                // Skip common non-game directories
                if (subDirName.StartsWith(".") || 
                    subDirName.Equals("Engine", StringComparison.OrdinalIgnoreCase) ||
                    subDirName.Equals("__pycache__", StringComparison.OrdinalIgnoreCase) ||
                    subDirName.Equals("node_modules", StringComparison.OrdinalIgnoreCase) ||
                    subDirName.Equals("CommonRedist", StringComparison.OrdinalIgnoreCase) ||
                    subDirName.Equals("__Installer", StringComparison.OrdinalIgnoreCase))
                    continue;

                FindUEGamePathsRecursive(subDir, ueGamePaths, currentDepth + 1, maxDepth);
            }
        }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Validates an "Engine" folder by checking for genuine Unreal Engine markers.
    /// Requires at least 2 signature directories or specific binaries to prevent false positives
    /// from other engines (Unity, CDProjekt, Amplitude, Bethesda Creation Engine, etc).
    /// </summary>
    private bool IsValidUEEngineFolder(string enginePath)
    {
        try
        {
            // Two of these six folders are enough. For example, an Engine folder holding Binaries
            // and Config passes without the DLL check.
            string[] ueMarkers = { "Binaries", "Content", "Shaders", "Config", "Plugins", "Programs" };
            int matchCount = 0;
            
            foreach (var marker in ueMarkers)
            {
                if (Directory.Exists(Path.Combine(enginePath, marker)))
                    matchCount++;
            }

            // If we have at least 2 of the core UE engine folders, it's highly likely to be Unreal Engine
            if (matchCount >= 2) return true;

            // Additional binary fingerprint check: UE games/engines always have UE4/UE5 DLLs or UnrealEditor
            var binariesWin64 = Path.Combine(enginePath, "Binaries", "Win64");
            // Fallback when fewer than two markers were found. File names in Binaries\Win64 are
            // checked for UE4, UE5 or UnrealEditor prefixes, or for PhysX or ShaderCompileWorker
            // in the name.
            if (Directory.Exists(binariesWin64))
            {
                var hasUEDll = Directory.GetFiles(binariesWin64, "*.dll").Any(f => 
                {
                    var fileName = Path.GetFileName(f);
                    return fileName.StartsWith("UE4", StringComparison.OrdinalIgnoreCase) || 
                           fileName.StartsWith("UE5", StringComparison.OrdinalIgnoreCase) || 
                           fileName.StartsWith("UnrealEditor", StringComparison.OrdinalIgnoreCase) ||
                           fileName.Contains("PhysX", StringComparison.OrdinalIgnoreCase) || 
                           fileName.Contains("ShaderCompileWorker", StringComparison.OrdinalIgnoreCase);
                });

                if (hasUEDll) return true;
            }

            // Logged so that skipped non-UE Engine folders show up in the scan log.
            FileLoggerService.LogInfo($"  ⊘ Rejected Engine folder (not UE): {enginePath} (only {matchCount} signature dirs found)");
            return false;
        }
        catch (Exception ex)
        {
            FileLoggerService.LogError($"Error validating Engine folder: {enginePath}", ex);
            // Any IO error counts as not Unreal, so the folder is left out rather than ending the
            // scan.
            return false;
        }
    }

    #endregion

    #region Install Game

    [RelayCommand]
    private async Task InstallGameAsync()
    {
        if (SelectedGame == null)
        {
            StatusMessage = "Please select a game first.";
            return;
        }

        IsInstalling = true;
        StatusMessage = $"Searching folders for {SelectedGame.Name}...";

        try
        {
            // Read fresh from disk rather than from _managedGamePaths. A read failure throws to
            // the catch below, and nothing is written.
            var managedGames = await LoadManagedGamesAsync();
            if (managedGames.Any(g => g.FilePath.Equals(SelectedGame.InstallDir, StringComparison.OrdinalIgnoreCase)))
            {
                StatusMessage = "This game is already managed.";
                IsInstalling = false;
                return;
            }

            // 1. Recursively search for required game folders
            var gameFolders = await FindGameFoldersAsync(SelectedGame.InstallDir);

            // Nothing is saved unless the folder search reports complete.
            if (!gameFolders.IsComplete)
            {
                StatusMessage = "Could not find all required game folders (Win64 exe, Win64 folder, Content folder).";
                IsInstalling = false;
                return;
            }

            // 2. Create managed game entry
            var managedGame = new ManagedGame
            {
                AppId = SelectedGame.AppId,
                Name = SelectedGame.Name,
                FilePath = SelectedGame.InstallDir,
                UEVersion = SelectedGame.UEVersion,
                HeaderImageUrl = SelectedGame.HeaderImageUrl,
                Win64ExecutablePath = gameFolders.Win64ExecutablePath,
                Win64FolderPath = gameFolders.Win64FolderPath,
                ContentFolderPath = gameFolders.ContentFolderPath,
                IsSupported = SelectedGame.IsSupported,
                AddedAt = DateTime.UtcNow
            };

            // 3. Save to managed_games.json
            managedGames.Add(managedGame);
            // Saved before the in-memory set changes. If the save throws, the game stays visible
            // and can be selected again.
            await SaveManagedGamesAsync(managedGames);

            // 4. Hide this game from discovery list (it's now managed)
            _managedGamePaths.Add(SelectedGame.InstallDir);
            // Selection is cleared before the refresh notification, so the view does not keep a
            // selected item that is now hidden.
            SelectedGame = null;
            OnPropertyChanged(nameof(FilteredGames));
            HasGames = FilteredGames.Any();

            StatusMessage = $"Successfully added {managedGame.Name}!";
            
            // Navigate to Games view after successful install
            NavigateToGamesRequested?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            StatusMessage = $"Error installing game: {ex.Message}";
        }
        finally
        {
            IsInstalling = false;
        }
    }

    /// <summary>
    /// Manually adds a game to the launcher from a selected executable.
    /// </summary>
    public async Task AddManualGameAsync(string exePath)
    {
        // An empty or missing path returns silently, without a status message or IsLoading change.
        if (string.IsNullOrEmpty(exePath) || !File.Exists(exePath)) return;

        // Uses IsLoading, not IsInstalling, so a scan cannot start while the manual add runs.
        IsLoading = true;
        StatusMessage = "Verifying game location...";

        try
        {
            // The game root is the folder that contains the selected executable
            var fileDir = Path.GetDirectoryName(exePath);
            // GetDirectoryName returns null for a drive root.
            if (string.IsNullOrEmpty(fileDir) || !Directory.Exists(fileDir))
            {
                StatusMessage = "Invalid directory.";
                return;
            }

            // The game root is always the executable's own folder. No parent folder is tried.
            string gameRoot = fileDir;

            // Verify if this is a valid UE game (must have an Engine folder next to the executable)
            if (!Directory.Exists(Path.Combine(gameRoot, "Engine")))
            {
                // The Engine folder is only checked for existence here. The marker validation used
                // by the scan is not applied.
                StatusMessage = "Selected folder does not contain an 'Engine' folder. Please select the executable in the game root.";
                return;
            }

            // Check if game root contains at least one valid non-engine child
            // If it contains NONE (only Engine folder), it's highly suspicious and likely a wrong selection
            var allSubDirs = Directory.GetDirectories(gameRoot);
            // Having no folders besides Engine is only logged. The add still goes ahead.
            var nonEngineSubDirs = allSubDirs
                .Where(p => Path.GetFileName(p) is string name && !name.Equals("Engine", StringComparison.OrdinalIgnoreCase) && !name.StartsWith(".") && !string.IsNullOrEmpty(name))
                .ToList();

            if (nonEngineSubDirs.Count == 0)
            {
                FileLoggerService.LogWarning($"Manual add: No sibling folders found alongside Engine in {gameRoot}");
            }

            // Prevent duplicate adds - checking against already managed games
            if (_managedGamePaths.Contains(gameRoot))
            {
                StatusMessage = "This game is already in your library.";
                return;
            }

            var directoryName = Path.GetFileName(gameRoot);
            // The "manual_" prefix plus a new GUID can never equal a numeric Steam AppId. Each add
            // gets a different ID, so duplicates are caught by path only.
            var game = new Game
            {
                AppId = $"manual_{Guid.NewGuid()}",
                Name = directoryName,
                InstallDir = gameRoot,
                HasEngineFolder = true,
                HeaderImageUrl = null
            };

            // Extract engine version for manual game
            game.UEVersion = await ExtractUEVersionAsync(gameRoot);

            // Locate required folders
            StatusMessage = $"Analyzing game structure for {game.Name}...";
            var folders = await FindGameFoldersAsync(game.InstallDir);

            if (!folders.IsComplete)
            {
                StatusMessage = "Could not find all required game folders (Win64 exe, Win64 folder, Content folder).";
                return;
            }

            // A read failure throws to the catch below, so an unreadable file is never
            // overwritten.
            var managedGames = await LoadManagedGamesAsync();
            if (managedGames.Any(g => g.FilePath.Equals(game.InstallDir, StringComparison.OrdinalIgnoreCase)))
            {
                StatusMessage = "This game is already in your library.";
                return;
            }

            // Manual games are never checked against the support API and are stored as
            // unsupported.
            var managedGame = new ManagedGame
            {
                AppId = game.AppId,
                Name = game.Name,
                FilePath = game.InstallDir,
                UEVersion = game.UEVersion,
                HeaderImageUrl = game.HeaderImageUrl,
                Win64ExecutablePath = folders.Win64ExecutablePath,
                Win64FolderPath = folders.Win64FolderPath,
                ContentFolderPath = folders.ContentFolderPath,
                IsSupported = false,
                AddedAt = DateTime.UtcNow
            };

            managedGames.Add(managedGame);
            await SaveManagedGamesAsync(managedGames);

            // Hide this game from discovery list (it's now managed)
            _managedGamePaths.Add(game.InstallDir);
            OnPropertyChanged(nameof(FilteredGames));

            StatusMessage = $"Successfully added {managedGame.Name} to library!";

            // Navigate to Games view after successful install
            NavigateToGamesRequested?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            FileLoggerService.LogError($"Error adding manual game from {exePath}", ex);
            StatusMessage = $"Error: {ex.Message}";
        }
        finally
        {
            IsLoading = false;
        }
    }

    #endregion

    #region Steam Parsing

    /// <summary>
    /// Pattern matching over the ACF text rather than a full parser. The first appid, name and
    /// installdir anywhere in the file are used. Null is returned without an appid or installdir. A
    /// missing name becomes "App 123" for AppId 123.
    /// </summary>
    private async Task<AppManifestInfo?> ParseManifestInfoAsync(string manifestPath, string steamAppsPath)
    {
        var content = await File.ReadAllTextAsync(manifestPath);
        var appIdMatch = Regex.Match(content, @"""appid""\s+""(\d+)""");
        var nameMatch = Regex.Match(content, @"""name""\s+""([^""]+)""");
        var installDirMatch = Regex.Match(content, @"""installdir""\s+""([^""]+)""");

        if (!appIdMatch.Success || !installDirMatch.Success) return null;

        var installDirRelPath = installDirMatch.Groups[1].Value;
        // installdir is relative. For example, "Foo" in library L becomes L\steamapps\common\Foo.
        var installDir = Path.Combine(steamAppsPath, "common", installDirRelPath);

        var info = new AppManifestInfo
        {
            AppId = appIdMatch.Groups[1].Value,
            Name = nameMatch.Success ? nameMatch.Groups[1].Value : $"App {appIdMatch.Groups[1].Value}",
            InstallDir = installDir,
            InstallDirName = installDirRelPath
        };

        // Parse "dlcappid" entries from the ACF (KEY VALUE, no braces)
        var dlcMatches = Regex.Matches(content, @"""dlcappid""\s+""(\d+)""");
        foreach (Match dlcMatch in dlcMatches)
        {
            var dlcId = dlcMatch.Groups[1].Value;
            // Duplicates and the app's own ID are dropped, so DlcAppIds never contains the base.
            if (!info.DlcAppIds.Contains(dlcId) && dlcId != info.AppId)
                info.DlcAppIds.Add(dlcId);
        }

        // Parse "SharedDepots" block for additional DLC AppIDs (e.g. Skyrim VR)
        var sharedDepotsBlock = Regex.Match(content, @"""SharedDepots""\s*\{([^}]*)\}", RegexOptions.Singleline);
        // The block captures text up to the first closing brace. Each entry is a pair of numbers,
        // and the second is kept. For example, "101" "202" yields 202.
        if (sharedDepotsBlock.Success)
        {
            var depotMatches = Regex.Matches(sharedDepotsBlock.Groups[1].Value, @"""(\d+)""\s+""(\d+)""");
            foreach (Match dm in depotMatches)
            {
                var referencedAppId = dm.Groups[2].Value;
                if (!info.SharedDepotAppIds.Contains(referencedAppId) && referencedAppId != info.AppId)
                    info.SharedDepotAppIds.Add(referencedAppId);
            }
        }

        FileLoggerService.LogInfo($"  Parsed manifest: {info.Name} (AppID: {info.AppId}), DLCs: [{string.Join(", ", info.DlcAppIds)}], SharedDepots: [{string.Join(", ", info.SharedDepotAppIds)}], InstallDir: {info.InstallDir}");
        return info;
    }

    /// <summary>
    /// The Steam install folder comes first, then each existing "path" from libraryfolders.vdf,
    /// skipping case-insensitive repeats. The list is empty when Steam is not found.
    /// </summary>
    private async Task<List<string>> GetSteamLibraryPathsAsync()
    {
        var libraryPaths = new List<string>();
        var steamInstallPath = GetSteamInstallPath();
        if (string.IsNullOrEmpty(steamInstallPath))
            return libraryPaths;

        libraryPaths.Add(steamInstallPath);

        var vdfPath = Path.Combine(steamInstallPath, "steamapps", "libraryfolders.vdf");
        if (!File.Exists(vdfPath))
            return libraryPaths;

        try
        {
            var vdfContent = await File.ReadAllTextAsync(vdfPath);
            var pathMatches = Regex.Matches(vdfContent, @"""path""\s+""([^""]+)""", RegexOptions.IgnoreCase);
            foreach (Match match in pathMatches)
            {
                // Unescape backslashes
                var path = match.Groups[1].Value.Replace(@"\\", @"\");
                if (Directory.Exists(path) && !libraryPaths.Contains(path, StringComparer.OrdinalIgnoreCase))
                    libraryPaths.Add(path);
            }
        }
        catch (Exception ex)
        {
            FileLoggerService.LogError("Error parsing libraryfolders.vdf", ex);
        }

        return libraryPaths;
    }

    /// <summary>
    /// The registry is read first. Any failure, including on a platform without a registry, falls
    /// through to the fixed locations.
    /// </summary>
    private string? GetSteamInstallPath()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam");
            var path = key?.GetValue("SteamPath") as string;
            if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                return path;
        }
        catch { }

        // Fallback
        var commonPaths = new[]
        {
            @"C:\Program Files (x86)\Steam",
            @"C:\Program Files\Steam",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Steam")
        };

        // Returns the first location that exists, or null when none does.
        return commonPaths.FirstOrDefault(Directory.Exists);
    }

    private async Task<string?> ExtractUEVersionAsync(string installDir)
    {
        return await Task.Run(() =>
        {
            try
            {
                var ueRoots = new List<string>();

                var rootBinaries = Path.Combine(installDir, "Binaries");
                if (Directory.Exists(rootBinaries))
                    ueRoots.Add(rootBinaries);

                // Look into immediate subdirectories to find subfolder Binaries if necessary
                foreach (var subDir in Directory.GetDirectories(installDir))
                {
                    if (!Path.GetFileName(subDir).Equals("Engine", StringComparison.OrdinalIgnoreCase))
                    {
                        var subBinaries = Path.Combine(subDir, "Binaries");
                        if (Directory.Exists(subBinaries))
                            ueRoots.Add(subBinaries);
                    }
                }

                foreach (var ueRoot in ueRoots)
                {
                    var win64Path = Path.Combine(ueRoot, "Win64");
                    if (!Directory.Exists(win64Path)) continue;

                    // Find the main executable - skip the CrashReportClient executables
                    var candidateExes = Directory.GetFiles(win64Path, "*.exe")
                        .Where(f => !Path.GetFileName(f).Contains("CrashReport", StringComparison.OrdinalIgnoreCase))
                        .ToList();

                    // A Binaries folder with no usable exe is skipped, and the next candidate is
                    // tried.
                    if (candidateExes.Count == 0) continue;

                    // Pick the largest exe as it's most likely the main game executable
                    var gameExe = candidateExes.OrderByDescending(f => new FileInfo(f).Length).First();

                    // Read PE header for version info
                    var versionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(gameExe);
                    
                    // An exe without version resources has an empty FileVersion, and the next
                    // candidate folder is tried.
                    if (!string.IsNullOrEmpty(versionInfo.FileVersion))
                    {
                        // FileVersion often looks like "4.22.2.0" or similar
                        // We want to extract major.minor only
                        var match = Regex.Match(versionInfo.FileVersion, @"^(\d+\.\d+)");
                        if (match.Success)
                        {
                            return $"UE {match.Groups[1].Value}";
                        }
                    }
                }

                return null;
            }
            catch
            {
                return null;
            }
        });
    }

    #endregion


    #region API and Metadata


    /// <summary>
    /// Any 2xx status means supported. Every other status, and any exception including a timeout,
    /// means unsupported. The body is only logged.
    /// </summary>
    private async Task<bool> CheckGameSupportedAsync(string steamAppId)
    {
        try
        {
            var url = $"{ApiBaseUrl}/games/steam/{steamAppId}";
            FileLoggerService.LogInfo($"[API] Checking support for AppID {steamAppId}: {url}");
            
            // No timeout is set on the shared client, so the HttpClient default of 100 seconds
            // applies per request.
            var response = await HttpClient.GetAsync(url);
            FileLoggerService.LogInfo($"[API] AppID {steamAppId} - Status: {response.StatusCode} ({(int)response.StatusCode})");
            
            if (response.IsSuccessStatusCode)
            {
                var responseContent = await response.Content.ReadAsStringAsync();
                FileLoggerService.LogInfo($"[API] AppID {steamAppId} - Response: {responseContent}");
                FileLoggerService.LogInfo($"[API] AppID {steamAppId} - SUPPORTED ✓");
                return true;
            }
            else
            {
                var errorContent = await response.Content.ReadAsStringAsync();
                FileLoggerService.LogInfo($"[API] AppID {steamAppId} - NOT SUPPORTED ✗ (Response: {errorContent})");
                return false;
            }
        }
        catch (Exception ex)
        {
            FileLoggerService.LogError($"[API ERROR] AppID {steamAppId}: {ex.Message}", ex);
            return false;
        }
    }

    /// <summary>
    /// The metadata cache lives only for one call. A fetched name or image overwrites the game's
    /// value only when it is non-empty. A failure for one game is logged, and that game keeps its
    /// values.
    /// </summary>
    private async Task FetchGameMetadataAsync(List<Game> games)
    {
        var metadataCache = new Dictionary<string, (string? name, string? headerImage)>();

        foreach (var game in games)
        {
            try
            {
                // Check cache first
                if (!metadataCache.TryGetValue(game.AppId, out var metadata))
                {
                    var url = RemoteServer.Rebase($"https://store.steampowered.com/api/appdetails?appids={game.AppId}");
                    var response = await HttpClient.GetStringAsync(url);
                    using var jsonDoc = JsonDocument.Parse(response);
                    
                    string? gameName = null;
                    string? headerImage = null;

                    // The Store response is keyed by the AppId as a string, so a response for
                    // another ID leaves both values null.
                    if (jsonDoc.RootElement.TryGetProperty(game.AppId, out var appData))
                    {
                        if (appData.TryGetProperty("success", out var success) && success.GetBoolean())
                        {
                            if (appData.TryGetProperty("data", out var data))
                            {
                                if (data.TryGetProperty("name", out var name))
                                    gameName = name.GetString();
                                
                                if (data.TryGetProperty("header_image", out var headerImg))
                                    headerImage = headerImg.GetString();
                            }
                        }
                    }
                    
                    metadata = (gameName, headerImage);
                    metadataCache[game.AppId] = metadata;
                    // The delay follows only real requests. Repeated AppIds served from the cache
                    // are not delayed.
                    await Task.Delay(100); // Rate limiting for Steam API
                }
                
                // Apply cached metadata
                if (!string.IsNullOrEmpty(metadata.headerImage))
                    game.HeaderImageUrl = metadata.headerImage;
                
                if (!string.IsNullOrEmpty(metadata.name))
                    game.Name = metadata.name;
            }
            catch (Exception ex)
            {
                FileLoggerService.LogError($"Error fetching metadata for {game.AppId}", ex);
            }
        }
    }

    /// <summary>
    /// Pre-fetches metadata for all candidate AppIds from Steam Store API.
    /// Also follows DLC links discovered via Steam's dlc array.
    /// Returns a dictionary of AppId -> metadata for use in folder matching.
    /// </summary>
    private async Task<Dictionary<string, AppMetadata>> PreFetchCandidateMetadataAsync(IEnumerable<string> candidateAppIds)
    {
        // Breadth-first over the candidates plus every DLC ID the Store lists. DLC lists of
        // fetched DLC are followed too. The processed set stops repeat fetches and cycles.
        var allMetadata = new Dictionary<string, AppMetadata>();
        var workQueue = new Queue<string>(candidateAppIds.Distinct());
        var processed = new HashSet<string>();

        while (workQueue.Count > 0)
        {
            var appId = workQueue.Dequeue();
            // The same ID can be queued twice from two DLC lists, so repeats are dropped when
            // dequeued.
            if (processed.Contains(appId)) continue;
            processed.Add(appId);

            try
            {
                var url = RemoteServer.Rebase($"https://store.steampowered.com/api/appdetails?appids={appId}");
                var response = await HttpClient.GetStringAsync(url);
                using var jsonDoc = JsonDocument.Parse(response);

                // Apps the Store reports as unsuccessful get no entry, so matching falls back to
                // manifest names for them.
                if (jsonDoc.RootElement.TryGetProperty(appId, out var appData) &&
                    appData.TryGetProperty("success", out var success) && success.GetBoolean() &&
                    appData.TryGetProperty("data", out var data))
                {
                    var metadata = new AppMetadata { AppId = appId };

                    if (data.TryGetProperty("name", out var name))
                        metadata.Name = name.GetString();

                    if (data.TryGetProperty("header_image", out var headerImg))
                        metadata.HeaderImageUrl = headerImg.GetString();

                    // Parse Steam's dlc array — these are AppIds this app lists as DLC
                    if (data.TryGetProperty("dlc", out var dlcArray) && dlcArray.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var dlcEntry in dlcArray.EnumerateArray())
                        {
                            // Store DLC IDs are JSON numbers. They are converted to strings to
                            // match the manifest AppIds.
                            var dlcAppId = dlcEntry.GetInt64().ToString();
                            metadata.StoreDlcAppIds.Add(dlcAppId);
                            
                            // Enqueue newly discovered DLC AppIds for metadata fetching
                            if (!processed.Contains(dlcAppId) && !allMetadata.ContainsKey(dlcAppId))
                            {
                                workQueue.Enqueue(dlcAppId);
                            }
                        }

                        if (metadata.StoreDlcAppIds.Count > 0)
                        {
                            FileLoggerService.LogInfo($"  Store API DLC list for {appId}: [{string.Join(", ", metadata.StoreDlcAppIds)}]");
                        }
                    }

                    // Parse fullgame for DLC AppIds — tells us THIS app is DLC of a base game
                    if (data.TryGetProperty("fullgame", out var fullGame) &&
                        fullGame.TryGetProperty("appid", out var fullGameAppId))
                    {
                        metadata.FullGameAppId = fullGameAppId.GetString();
                        FileLoggerService.LogInfo($"  DLC {appId} belongs to base game: {metadata.FullGameAppId}");
                    }

                    allMetadata[appId] = metadata;
                    FileLoggerService.LogInfo($"Pre-fetched metadata for {appId}: {metadata.Name}");
                }

                // The delay is skipped when the request or parse throws, so failures are retried
                // at no slower pace.
                await Task.Delay(200); // Rate limiting for Steam API
            }
            catch (Exception ex)
            {
                FileLoggerService.LogError($"Error pre-fetching metadata for {appId}", ex);
            }
        }

        return allMetadata;
    }

    #endregion

    #region DLC Folder Matching

    /// <summary>
    /// Normalizes a game name or folder name for comparison by stripping
    /// non-alphanumeric characters and converting to lowercase.
    /// E.g. "Oblivion of the Isles" → "oblivionoftheisles"
    /// </summary>
    private static string NormalizeForComparison(string input)
    {
        // Only ASCII letters and digits survive. A name written entirely in other scripts becomes
        // empty, which is why callers check for a non-zero length.
        if (string.IsNullOrEmpty(input)) return string.Empty;
        return Regex.Replace(input, @"[^a-zA-Z0-9]", "").ToLowerInvariant();
    }

    /// <summary>
    /// Splits a string into meaningful tokens by common separators (spaces, underscores, hyphens, dots).
    /// E.g. "Shivering_Isles" → ["shivering", "isles"]
    /// Also splits camelCase: "OblivionModding" → ["oblivion", "modding"]
    /// </summary>
    private static List<string> TokenizeForMatching(string input)
    {
        // "ShiveringIsles_DLC2" splits into "ShiveringIsles" and "DLC2", then at case and digit
        // boundaries into shivering, isles, dlc, 2.
        if (string.IsNullOrEmpty(input)) return new List<string>();

        // First split by explicit separators
        var explicitTokens = Regex.Split(input, @"[_\-\s\.\,\(\)\[\]]+")
            .Where(p => !string.IsNullOrEmpty(p))
            .ToList();

        // Also split each token by camelCase boundaries
        var allTokens = new List<string>();
        foreach (var token in explicitTokens)
        {
            var camelSplit = Regex.Split(token, @"(?<=[a-z])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])|(?<=[a-zA-Z])(?=[0-9])|(?<=[0-9])(?=[a-zA-Z])")
                .Where(t => !string.IsNullOrEmpty(t))
                .Select(t => t.ToLowerInvariant())
                .ToList();
            allTokens.AddRange(camelSplit);
        }

        return allTokens.Where(t => t.Length > 0).ToList();
    }

    /// <summary>
    /// Resolves which DLC a subfolder belongs to using a 3-tier strategy:
    /// 
    /// TIER 1 (Manifest-exact): Look up the installdir of the base game across all
    /// Steam libraries. If a sibling manifest shares the same installdir, and its
    /// name matches the folder name, it's definitive — no API needed.
    /// 
    /// TIER 2 (Store API): Use the Steam Store API's `fullgame` field to identify
    /// which DLC AppIds belong to this base game. Then match the subfolder name
    /// against those specific DLC names.
    /// 
    /// TIER 3 (Fuzzy): As a last resort, match the folder name against all
    /// remaining candidate names by name containment and word overlap.
    /// </summary>
    private AppMetadata? ResolveDlcForSubfolder(
        string folderName,
        AppManifestInfo baseManifest,
        Dictionary<string, AppMetadata> candidateMetadata,
        Dictionary<string, List<AppManifestInfo>> installDirIndex,
        Dictionary<string, AppMetadata> allMetadata,
        HashSet<string> alreadyMatchedDlcIds)
    {
        // With no fetched metadata at all, no tier is tried, including the manifest-based Tier 1.
        if (string.IsNullOrEmpty(folderName) || candidateMetadata.Count == 0)
            return null;

        // --- TIER 1: Manifest-exact installdir match ---
        FileLoggerService.LogInfo($"    [Tier 1] Manifest-based matching for '{folderName}'");

        // Siblings are the manifests with the same installdir name in any scanned library,
        // including the base itself.
        if (installDirIndex.TryGetValue(baseManifest.InstallDirName, out var siblingManifests))
        {
            var normalizedFolder = NormalizeForComparison(folderName);

            // The first qualifying sibling in index order is returned, so manifest order decides
            // between two plausible matches.
            foreach (var sibling in siblingManifests)
            {
                // Skip the base game itself and already-matched DLCs
                if (sibling.AppId == baseManifest.AppId || alreadyMatchedDlcIds.Contains(sibling.AppId))
                    continue;

                // Check if this sibling's name matches the folder name
                var normalizedSiblingName = NormalizeForComparison(sibling.Name);
                
                // Exact normalized match or name contains folder or folder contains name (a name with no letters or digits left takes no part)
                if (normalizedSiblingName.Length > 0 && normalizedFolder.Length > 0 &&
                    (normalizedSiblingName == normalizedFolder ||
                    normalizedSiblingName.Contains(normalizedFolder, StringComparison.OrdinalIgnoreCase) ||
                    normalizedFolder.Contains(normalizedSiblingName, StringComparison.OrdinalIgnoreCase)))
                {
                    // The containment test works in both directions. A sibling named "Isles"
                    // matches folder "IslesPack", because "isles" is inside "islespack".
                    FileLoggerService.LogInfo($"    [Tier 1] ✓ Manifest name match: '{sibling.Name}' (AppID: {sibling.AppId})");
                    // Retrieve full metadata if available, otherwise construct minimal
                    return allMetadata.TryGetValue(sibling.AppId, out var fm) ? fm : new AppMetadata { AppId = sibling.AppId, Name = sibling.Name };
                }

                // Tokenized name comparison as backup within Tier 1
                var siblingTokens = TokenizeForMatching(sibling.Name);
                var folderTokens = TokenizeForMatching(folderName);
                
                // Check for significant token overlap
                var significantSiblingTokens = siblingTokens.Where(t => t.Length > 2).ToList();
                var significantFolderTokens = folderTokens.Where(t => t.Length > 2).ToList();
                
                // Only tokens longer than two characters count, so numbers such as "2" never add
                // to the overlap. For example, "Shivering_Isles" has two such tokens and needs
                // both to match.
                int sharedTokens = significantFolderTokens.Count(ft => 
                    significantSiblingTokens.Any(mt => mt.Equals(ft, StringComparison.OrdinalIgnoreCase)));
                
                // A folder name with one significant token needs one shared token, otherwise two are required
                int requiredMatches = significantFolderTokens.Count <= 1 ? 1 : 2;
                
                if (sharedTokens >= requiredMatches && significantFolderTokens.Count > 0)
                {
                    // Additional check: make sure they're not matching on version numbers
                    var folderNumbers = folderTokens.Where(t => t.All(char.IsDigit)).ToList();
                    var manifestNumbers = siblingTokens.Where(t => t.All(char.IsDigit)).ToList();
                    
                    // Numbers act as a veto. Folder "Pack2" against sibling "Pack 3" shares
                    // "pack", but 2 and 3 disagree, so the sibling is skipped.
                    if (folderNumbers.Count > 0 && manifestNumbers.Count > 0)
                    {
                        // If both have numbers, they must agree
                        if (!folderNumbers.Any(fn => manifestNumbers.Contains(fn)))
                        {
                            continue; // Numbers don't match, skip this sibling
                        }
                    }

                    FileLoggerService.LogInfo($"    [Tier 1] ✓ Token match: '{sibling.Name}' (AppID: {sibling.AppId}), matched {sharedTokens}/{significantFolderTokens.Count} tokens");
                    return allMetadata.TryGetValue(sibling.AppId, out var fm) ? fm : new AppMetadata { AppId = sibling.AppId, Name = sibling.Name };
                }
            }
        }

        FileLoggerService.LogInfo($"    [Tier 1] No manifest match found");

        // --- TIER 1b: Only one unmatched non-base candidate ---
        // If there's only 1 unmatched DLC candidate, it's almost certainly the DLC
        var unmatchedCandidates = candidateMetadata.Keys
            .Where(id => id != baseManifest.AppId && !alreadyMatchedDlcIds.Contains(id))
            .ToList();
        
        // The single remaining candidate is returned whatever the folder is called. After it is
        // claimed, later subfolders of the same game find no candidates here.
        if (unmatchedCandidates.Count == 1)
        {
            var soleCandidateId = unmatchedCandidates[0];
            if (candidateMetadata.TryGetValue(soleCandidateId, out var soleCandidate))
            {
                FileLoggerService.LogInfo($"    [Tier 1b] ✓ Only one unmatched DLC candidate: '{soleCandidate.Name}' (AppID: {soleCandidateId})");
                return soleCandidate;
            }
        }

        // --- TIER 2: Store API `fullgame` field ---
        FileLoggerService.LogInfo($"    [Tier 2] Store API-based matching for '{folderName}'");

        // Build list of DLC candidates that belong to our base game
        var confirmedDlcCandidates = new Dictionary<string, AppMetadata>();
        // Only the base's own DLC IDs that have fetched metadata and are not yet claimed are
        // considered.
        foreach (var dlcId in baseManifest.DlcAppIds)
        {
            if (alreadyMatchedDlcIds.Contains(dlcId)) continue;
            if (allMetadata.TryGetValue(dlcId, out var meta))
            {
                // Check if this Store API entry confirms it's DLC of our base game
                if (meta.FullGameAppId == baseManifest.AppId || baseManifest.DlcAppIds.Contains(dlcId))
                {
                    confirmedDlcCandidates[dlcId] = meta;
                }
            }
        }

        if (confirmedDlcCandidates.Count > 0)
        {
            // When we have confirmed DLC, use those names for matching
            var storeMatch = MatchFolderToMetadata(folderName, confirmedDlcCandidates, baseManifest.AppId);
            // The same scoring and threshold as Tier 3 apply, but only over confirmed DLC.
            if (storeMatch != null)
            {
                FileLoggerService.LogInfo($"    [Tier 2] ✓ Store API match: '{storeMatch.Name}' (AppID: {storeMatch.AppId})");
                return storeMatch;
            }
        }

        FileLoggerService.LogInfo($"    [Tier 2] No Store API match found");

        // --- TIER 3: Fuzzy match ---
        // Build a filtered candidate dictionary excluding ALL already-matched AppIds
        FileLoggerService.LogInfo($"    [Tier 3] Fuzzy name matching for '{folderName}'");

        // The base game's own entry stays in the pool. If it wins, the caller adds the base AppId
        // to the claimed set, so later subfolders cannot match it again.
        var availableCandidates = candidateMetadata
            .Where(kvp => !alreadyMatchedDlcIds.Contains(kvp.Key))
            .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        if (availableCandidates.Count > 0)
        {
            var tier3Match = MatchFolderToMetadata(folderName, availableCandidates, baseManifest.AppId);
            if (tier3Match != null)
            {
                FileLoggerService.LogInfo($"    [Tier 3] ✓ Fuzzy match: '{tier3Match.Name}' (AppID: {tier3Match.AppId})");
                return tier3Match;
            }
        }

        FileLoggerService.LogInfo($"    [Tier 3] No fuzzy match found");
        return null;
    }

    /// <summary>
    /// Name-matching engine that scores each candidate name against the folder name:
    /// 
    /// - EXACT match of normalized strings → 100
    /// - Name ends with folder name → 80
    /// - Name contains folder name → 60
    /// - Folder name contains name → 40
    /// - Otherwise word overlap of significant tokens → 20-50, plus 5 per matching version number;
    ///   conflicting version numbers give no match.
    /// 
    /// Matches on DLC (not the base game) get a small bonus. A score of at least 30 is required.
    /// </summary>
    private AppMetadata? MatchFolderToMetadata(
        string folderName,
        Dictionary<string, AppMetadata> metadataDict,
        string baseAppId)
    {
        // Scores every named candidate and keeps the first highest score. With ties, dictionary
        // order decides. The maximum is 105: an exact match plus the DLC bonus.
        if (string.IsNullOrEmpty(folderName) || metadataDict.Count == 0)
            return null;

        var normalizedFolder = NormalizeForComparison(folderName);
        var folderTokens = TokenizeForMatching(folderName);
        var significantFolderTokens = folderTokens.Where(t => t.Length > 2).ToList();
        var folderNumbers = folderTokens.Where(t => t.All(char.IsDigit) && t.Length > 0).ToList();

        AppMetadata? bestMatch = null;
        int bestScore = 0;

        foreach (var (appId, metadata) in metadataDict)
        {
            // Entries without a name can never match, even if their AppId is wanted.
            if (string.IsNullOrEmpty(metadata.Name)) continue;

            var normalizedName = NormalizeForComparison(metadata.Name);
            
            int score = 0;
            // A name or folder with no letters or digits left gives no normalized signal, only the token overlap below
            bool comparable = normalizedName.Length > 0 && normalizedFolder.Length > 0;

            // Exact normalized match (strongest signal)
            if (comparable && normalizedName == normalizedFolder)
            {
                score = 100;
            }
            // Name ends with folder name
            // e.g., "Shivering_Isles" → "TheElderScrollsIVShiveringIsles" ENDS WITH "shiveringisles"
            else if (comparable && normalizedName.EndsWith(normalizedFolder, StringComparison.OrdinalIgnoreCase))
            {
                // For example, folder "Shivering_Isles" against name "The Elder Scrolls IV:
                // Shivering Isles" scores 80, or 85 for a DLC.
                score = 80;
            }
            // Name contains folder name
            else if (comparable && normalizedName.Contains(normalizedFolder, StringComparison.OrdinalIgnoreCase))
            {
                score = 60;
            }
            // Folder name contains name
            else if (comparable && normalizedFolder.Contains(normalizedName, StringComparison.OrdinalIgnoreCase))
            {
                score = 40;
            }
            // Folder token to name token BIDIRECTIONAL matching
            else
            {
                // Token overlap is used only when neither normalized string contains the other.
                var nameTokens = TokenizeForMatching(metadata.Name);
                var significantNameTokens = nameTokens.Where(t => t.Length > 2).ToList();
                var nameNumbers = nameTokens.Where(t => t.All(char.IsDigit) && t.Length > 0).ToList();

                // Both have version numbers but none of them agree — no match
                bool numbersConflict = folderNumbers.Count > 0 && nameNumbers.Count > 0 &&
                                       !folderNumbers.Any(fn => nameNumbers.Contains(fn));

                if (!numbersConflict)
                {
                    // Check how many of our meaningful folder tokens appear in the game name
                    int folderTokensInName = significantFolderTokens.Count(ft =>
                        significantNameTokens.Any(nt => nt.Equals(ft, StringComparison.OrdinalIgnoreCase)));

                    // Check how many of the game's meaningful name tokens appear in our folder
                    int nameTokensInFolder = significantNameTokens.Count(nt =>
                        significantFolderTokens.Any(ft => ft.Equals(nt, StringComparison.OrdinalIgnoreCase)));

                    int numberMatch = folderNumbers.Count(fn => nameNumbers.Contains(fn));

                    // Overlap is taken in the better direction against the larger token count.
                    // Folder "Isles_Pack" against "Shivering Isles" gives 1 of 2, so 20 + 15 = 35,
                    // or 40 for a DLC.
                    int totalMatches = Math.Max(folderTokensInName, nameTokensInFolder);
                    int totalTokens = Math.Max(
                        significantFolderTokens.Count > 0 ? significantFolderTokens.Count : 1,
                        significantNameTokens.Count > 0 ? significantNameTokens.Count : 1);

                    if (totalMatches > 0)
                    {
                        double overlapRatio = (double)totalMatches / totalTokens;
                        // The cast truncates. For example, 1 match of 4 gives 20 + 7 = 27, which
                        // the DLC bonus lifts to 32.
                        score = 20 + (int)(overlapRatio * 30) + numberMatch * 5; // 20-50 range plus version number bonus
                    }
                }
            }

            // Prefer DLC matches over base game (DLC has different AppId)
            if (appId != baseAppId && score > 0)
            {
                // The bonus can decide acceptance. A 27 for a DLC becomes 32 and passes, while the
                // same 27 for the base fails.
                score += 5;
            }

            if (score > bestScore)
            {
                bestScore = score;
                bestMatch = metadata;
            }
        }

        // Minimum threshold: score of at least 30 is required to accept a match.
        if (bestScore >= 30)
        {
            // bestMatch is never null here, because a score of 30 or more was recorded together
            // with a match.
            FileLoggerService.LogInfo($"    Fuzzy matched folder '{folderName}' to '{bestMatch?.Name}' (AppID: {bestMatch?.AppId}) with score {bestScore}");
            return bestMatch;
        }

        FileLoggerService.LogInfo($"    No confident fuzzy match for folder '{folderName}' (best score: {bestScore})");
        return null;
    }

    #endregion

    #region Find Game Folders

    /// <summary>
    /// Depth-first with no depth limit. The search stops as soon as folders.IsComplete is true.
    /// Matches found earlier in enumeration order win.
    /// </summary>
    public async Task<GameFolders> FindGameFoldersAsync(string rootPath)
    {
        var folders = new GameFolders();
        
        await Task.Run(() =>
        {
            FindGameFoldersRecursive(rootPath, folders);
        });

        return folders;
    }

    private void FindGameFoldersRecursive(string currentPath, GameFolders folders)
    {
        // Checked on entry and before each child, so a completed search stops descending right
        // away.
        if (folders.IsComplete) return;

        try
        {
            // Skip Engine directory completely for performance (it contains thousands of files)
            foreach (var dir in Directory.EnumerateDirectories(currentPath))
            {
                // Engine is skipped, but Content and Win64 folders are still descended into after
                // being recorded.
                if (folders.IsComplete) return;

                var dirName = Path.GetFileName(dir);

                // Skip Engine folders
                if (dirName.Equals("Engine", StringComparison.OrdinalIgnoreCase))
                    continue;

                // 1. Content folder: Match first game content folder, ignore mod folders under Binaries/Win64
                if (dirName.Equals("Content", StringComparison.OrdinalIgnoreCase) && string.IsNullOrEmpty(folders.ContentFolderPath))
                {
                    // If this content folder is located inside Binaries or Win64, it's a mod folder, skip it
                    if (IsInsideBinariesOrWin64(dir))
                    {
                        FileLoggerService.LogInfo($"  ⊘ Skipping Content folder inside Binaries/Win64 (likely mod folder): {dir}");
                        continue;
                    }

                    // A Content folder counts only with a Paks folder, a top-level .uasset or any
                    // subfolder. An empty one is skipped, and the search keeps looking.
                    bool isRealContent = Directory.Exists(Path.Combine(dir, "Paks")) || 
                                         Directory.GetFiles(dir, "*.uasset", SearchOption.TopDirectoryOnly).Any() ||
                                         Directory.GetDirectories(dir).Length > 0;

                    if (isRealContent)
                    {
                        folders.ContentFolderPath = dir;
                    }
                }

                // 2. Win64 folder: Directly inside a 'Binaries' folder
                if (dirName.Equals("Win64", StringComparison.OrdinalIgnoreCase))
                {
                    // Only a Win64 folder directly under Binaries counts. The first one found is
                    // kept even without an exe, and later Win64 folders are then ignored, so the
                    // executable path stays empty.
                    var parent = Directory.GetParent(dir);
                    if (parent != null && parent.Name.Equals("Binaries", StringComparison.OrdinalIgnoreCase))
                    {
                        if (string.IsNullOrEmpty(folders.Win64FolderPath))
                        {
                            folders.Win64FolderPath = dir;

                            // Look for executable directly in this Win64 dir
                            var exeFiles = Directory.GetFiles(dir, "*.exe")
                                                    .Where(f => !Path.GetFileName(f).Contains("CrashReport", StringComparison.OrdinalIgnoreCase))
                                                    .ToArray();
                            if (exeFiles.Length > 0)
                            {
                                // The largest exe is taken, as in ExtractUEVersionAsync, so both
                                // pick the same binary.
                                folders.Win64ExecutablePath = exeFiles.OrderByDescending(f => new FileInfo(f).Length).First();
                            }
                        }
                    }
                }

                // Recurse deeper
                FindGameFoldersRecursive(dir, folders);
            }
        }
        catch (UnauthorizedAccessException) { }
        catch (Exception ex)
        {
            // Any other error is logged, and only this subtree is skipped.
            FileLoggerService.LogError($"Error searching directory {currentPath}", ex);
        }
    }

    private static bool IsInsideBinariesOrWin64(string directoryPath)
    {
        // Every ancestor up to the drive root is checked. Any folder named Binaries or Win64 above
        // the Content folder marks it as nested.
        var parent = Directory.GetParent(directoryPath);
        while (parent != null)
        {
            var name = parent.Name;
            if (name.Equals("Binaries", StringComparison.OrdinalIgnoreCase) ||
                name.Equals("Win64", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            parent = parent.Parent;
        }
        return false;
    }

    #endregion

    #region Persistence

    /// <summary>
    /// Creates the folder as a side effect. A missing file, or a file holding JSON null, gives an
    /// empty list. Read or parse errors rethrow.
    /// </summary>
    private async Task<List<ManagedGame>> LoadManagedGamesAsync()
    {
        try
        {
            var dir = Path.GetDirectoryName(ManagedGamesPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            if (!File.Exists(ManagedGamesPath))
                return new List<ManagedGame>();

            var json = await File.ReadAllTextAsync(ManagedGamesPath);
            return JsonSerializer.Deserialize<List<ManagedGame>>(json) ?? new List<ManagedGame>();
        }
        catch (Exception ex)
        {
            FileLoggerService.LogError("Error loading managed games", ex);
            throw; // an unreadable library is an error, not an empty one: saving over it would lose every game
        }
    }

    /// <summary>
    /// Rewrites the whole file from the given list. Callers must pass everything they loaded plus
    /// their additions, since any entry left out is dropped from the file.
    /// </summary>
    private async Task SaveManagedGamesAsync(List<ManagedGame> games)
    {
        try
        {
            var dir = Path.GetDirectoryName(ManagedGamesPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            var json = JsonSerializer.Serialize(games, new JsonSerializerOptions
            {
                WriteIndented = true
            });

            await File.WriteAllTextAsync(ManagedGamesPath, json);
        }
        catch (Exception ex)
        {
            FileLoggerService.LogError("Error saving managed games", ex);
            throw;
        }
    }

    #endregion
}
