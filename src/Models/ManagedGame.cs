using System;
using System.Collections.Generic;

namespace ULauncher.Models;

/// <summary>
/// Record of a game under management; both file lists start empty, so callers can append without
/// null checks.
/// </summary>
public class ManagedGame
{
    public string AppId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? UEVersion { get; set; }
    public string FilePath { get; set; } = string.Empty;
    /// <summary>
    /// The initializer sets the construction time in UTC; a deserializer overwrites it only when
    /// the stored value is present.
    /// </summary>
    public DateTime AddedAt { get; set; } = DateTime.UtcNow;
    public string? HeaderImageUrl { get; set; }

    // Game folder paths
    public string? Win64ExecutablePath { get; set; }  // Folder containing game .exe
    public string? Win64FolderPath { get; set; }       // Binaries/Win64 folder
    public string? ContentFolderPath { get; set; }     // Content folder for pak files
    public bool IsSupported { get; set; }

    // Track installed version's files for cleanup when switching versions
    public List<string> ULoaderInstalledFiles { get; set; } = [];

    // UEditor2 management
    public string? UEditor2Version { get; set; }
    public List<string> UEditor2InstalledFiles { get; set; } = [];  // Files to cleanup
}
