using System;
using System.Threading.Tasks;
using Velopack;
using Velopack.Sources;

namespace ULauncher.Services.Downloads;

// TODO(issue 7): point at UpdateService's check.
public static class UpdateHandler
{
    public static event Action<bool>? UpdatedOrRegular;

    public static Task InitAsync(IUpdateSource source, UpdateOptions options)
    {
        UpdatedOrRegular?.Invoke(false);
        return Task.CompletedTask;
    }
}
