/*
 * Runs a setting's apply callback through Exiled's Toolkit when it is installed and new enough, so
 * the setting can change live. Otherwise the callback runs just once. Watch is the single entry
 * point: it tries Toolkit first and falls back to ApplyOnce when Toolkit is missing or too old.
 */
using BepInEx.Unity.IL2CPP;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace QuietToilet.Adapters;

/// <summary>
/// Lets a setting change apply right away when Exiled's Toolkit is installed,
/// without Toolkit becoming a hard requirement.
/// </summary>
internal static class OptionalLive
{
    public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";

    public const string MissingNote =
        "Exiled's Toolkit is not installed, so settings are read once at start. " +
        "Install Toolkit 0.4.0 or newer to change settings in game without a restart.";

    /// <summary>
    /// Lazy, so the log source is created only when a warning or error is actually written.
    /// </summary>
    private static readonly Lazy<ManualLogSource> Log =
        new(() => Logger.CreateLogSource(typeof(OptionalLive).Assembly.GetName().Name ?? "Settings"));

    public static bool IsToolkitInstalled =>
        IL2CPPChainloader.Instance.Plugins.ContainsKey(ToolkitGuid);

    /// <summary>
    /// The callback rereads entry.Value every time it runs, so it sees the current value and not
    /// the value at Watch time.
    /// </summary>
    public static void Watch<T>(ConfigEntry<T> entry, Action<T> apply) =>
        Watch(() => apply(entry.Value), entry);

    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        // When Toolkit is absent, the short-circuit means TryWatchWithToolkit is never reached, so
        // nothing that references Toolkit is compiled.
        if (IsToolkitInstalled && TryWatchWithToolkit(apply, entries)) return;
        ApplyOnce(apply);
    }

    /// <summary>Returns false when the installed Toolkit is too old to have it.</summary>
    private static bool TryWatchWithToolkit(Action apply, ConfigEntryBase[] entries)
    {
        try
        {
            // An absent or old Toolkit surfaces here as a type, method or assembly load failure,
            // which the filter catches. Any other exception from Toolkit propagates to the caller.
            WatchWithToolkit(apply, entries);
            return true;
        }
        catch (Exception e) when (e is TypeLoadException or MissingMethodException or FileNotFoundException or FileLoadException)
        {
            Log.Value.LogWarning("Exiled's Toolkit is older than 0.4.0, " +
                                 "so settings are read once at start: " + e.Message);
            return false;
        }
    }

    /// <summary>Kept apart so loading this class never loads Toolkit with it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void WatchWithToolkit(Action apply, ConfigEntryBase[] entries) =>
        ExiledToolkit.LiveSettings.Watch(apply, entries);

    private static void ApplyOnce(Action apply)
    {
        try
        {
            // On this path a throwing callback is logged and not rethrown, so it never escapes
            // Watch.
            apply();
        }
        catch (Exception e)
        {
            Log.Value.LogError($"could not apply a setting: {e}");
        }
    }
}
