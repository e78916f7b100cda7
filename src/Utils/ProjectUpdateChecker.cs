using System;
using ULauncher.Services;

namespace ULauncher.Utils;

/// <summary>
///     The launcher's update check for the whole run: UpdateService's, bound at startup and disposed at exit.
/// </summary>
public sealed class ProjectUpdateChecker : UpdateService, IDisposable
{
    public static ProjectUpdateChecker Instance { get; } = new();

    // The check holds nothing open between calls.
    public void Dispose()
    {
    }
}
