/*
 * Harmony hooks that decide, per FMOD event path, whether a sound is blocked or silenced. The
 * decision uses the plan from MuteKnownPaths and the keywords from Configure. Play calls get a
 * prefix that returns false to skip the original. GetOrCreateInstance gets a postfix that zeroes
 * the volume of the returned instance. Every hook goes through Judge, which caches one verdict per
 * path until the plan or settings change. Apply sets the log sinks before patching, so each hook
 * result reaches them.
 */
using HarmonyLib;
using FMODUnity;
using UnityEngine;
using GameCore.HotUpdate;
using QuietToilet.Core;

namespace QuietToilet.Adapters;

/// <summary>
/// Silences muted sounds as they start. Three routes: the game's FmodManager play calls,
/// its GetOrCreateInstance cache, and the FMOD RuntimeManager one-shots.
/// </summary>
internal static class SoundGate
{
    /// <summary>
    /// Verdicts caches the decision per path and is cleared by both MuteKnownPaths and Configure.
    /// Reported keeps the last logged verdict and is cleared only by Configure. As a result, a new
    /// plan re-logs only paths whose verdict flipped.
    /// </summary>
    private static readonly Dictionary<string, bool> Verdicts = new(StringComparer.Ordinal);
    private static readonly Dictionary<string, bool> Reported = new(StringComparer.Ordinal);

    /// <summary>
    /// Starts as the plan for no toilet sounds and no extra paths, until MuteKnownPaths replaces
    /// it.
    /// </summary>
    private static MutePlan _plan = MuteRules.Plan(ToiletSounds.None, []);
    private static IReadOnlyList<string> _pathKeywords = [];
    private static bool _isLoggingHeard;
    private static Action<string> _log = _ => { };
    private static Action<string> _logFileOnly = _ => { };

    public static void Apply(Harmony harmony, Action<string> log, Action<string> logFileOnly)
    {
        _log = log;
        _logFileOnly = logFileOnly;

        foreach (var name in new[]
                 {
                     nameof(FmodManager.Play2dAction),
                     nameof(FmodManager.PlayBattle3dAction),
                     nameof(FmodManager.PlayBattle3dActionFollow),
                     nameof(FmodManager.PlayEnv3dAction)
                 })
        {
            // Looked up by name alone, each with a skip-if-muted prefix and no postfix.
            Patch(harmony, typeof(FmodManager), name, null, skipIfMuted: nameof(SkipIfMuted));
        }

        Patch(harmony, typeof(FmodManager), nameof(FmodManager.GetOrCreateInstance), null,
            keepMuted: nameof(SilenceIfMuted));
        // Only these parameter lists are hooked. Other PlayOneShot and PlayOneShotAttached
        // overloads stay untouched.
        Patch(harmony, typeof(RuntimeManager), nameof(RuntimeManager.PlayOneShot),
            [typeof(string), typeof(Vector3)], skipIfMuted: nameof(SkipIfMuted));
        Patch(harmony, typeof(RuntimeManager), nameof(RuntimeManager.PlayOneShotAttached),
            [typeof(string), typeof(GameObject)], skipIfMuted: nameof(SkipIfMuted));
    }

    public static void Configure(IReadOnlyList<string> pathKeywords, bool isLoggingHeard)
    {
        _pathKeywords = pathKeywords;
        _isLoggingHeard = isLoggingHeard;
        Verdicts.Clear();
        Reported.Clear();
    }

    public static void MuteKnownPaths(MutePlan plan)
    {
        _plan = plan;
        Verdicts.Clear();
    }

    private static void Patch(Harmony harmony, Type owner, string target, Type[]? parameters,
        string? skipIfMuted = null, string? keepMuted = null)
    {
        try
        {
            // A failed lookup becomes an exception, so it lands in the same catch and log line as
            // a failed patch. One failing target does not stop the rest.
            var original = AccessTools.Method(owner, target, parameters)
                ?? throw new MissingMethodException(owner.Name, target);
            harmony.Patch(original, prefix: Hook(skipIfMuted), postfix: Hook(keepMuted));
            _log($"hooked {owner.Name}.{target}");
        }
        catch (Exception e)
        {
            _log($"could not hook {owner.Name}.{target}: {e.Message}");
        }
    }

    private static HarmonyMethod? Hook(string? name) =>
        name == null ? null : new HarmonyMethod(typeof(SoundGate), name);

    /// <summary>
    /// __0 is the event path and the method name becomes the "via" label. Returning false makes
    /// Harmony skip the original, so a muted sound never starts.
    /// </summary>
    private static bool SkipIfMuted(string __0, System.Reflection.MethodBase __originalMethod) =>
        !Judge(__0, __originalMethod.Name);

    // The postfix has to run after the instance exists, or there is nothing to silence.
    private static void SilenceIfMuted(FmodCache __result, string __0)
    {
        try
        {
            // The caller still receives its cache entry. Only a muted path's instance gets volume
            // zero.
            if (__result == null || !Judge(__0, nameof(FmodManager.GetOrCreateInstance))) return;
            __result.Instance.setVolume(0f);
        }
        catch (Exception e)
        {
            _log("GetOrCreateInstance hook failed: " + e.Message);
        }
    }

    private static bool Judge(string? eventPath, string via)
    {
        try
        {
            // A null path is never muted.
            if (eventPath == null) return false;

            // A few sounds start many times a second, so judge each path once and say it once.
            if (Verdicts.TryGetValue(eventPath, out var cached)) return cached;

            // The first time a path is seen, ShouldMute decides and the result is cached and
            // reported. Every later start of that path returns the cached bool with no report.
            var isMuted = MuteRules.ShouldMute(eventPath, _plan, _pathKeywords);
            Verdicts[eventPath] = isMuted;
            Report(eventPath, isMuted, via);
            return isMuted;
        }
        catch (Exception e)
        {
            _log("sound check failed: " + e.Message);
            // On error the verdict is false, so the sound plays.
            return false;
        }
    }

    private static void Report(string eventPath, bool isMuted, string via)
    {
        if (!_isLoggingHeard) return;

        // Logs only a path's first verdict and any later change, such as a heard path becoming
        // MUTED under a new plan.
        if (Reported.TryGetValue(eventPath, out var last) && last == isMuted) return;
        Reported[eventPath] = isMuted;

        // Heard sounds go to the file only, since there are many of them and they
        // would drown the console.
        if (isMuted) _log($"MUTED {eventPath} (via {via})");
        else _logFileOnly($"heard {eventPath} (via {via})");
    }
}
