/*
 * Unity component that polls for the game's tables every two seconds of unscaled time. Once two
 * consecutive reads look settled, it builds a mute plan, hands it to SoundGate, logs what it found
 * and disables itself. After 60 polls without settling it gives up, and SoundGate keeps whatever
 * plan it last had. The static fields hold the keywords, extra paths and log sink it uses, with
 * empty defaults.
 */
using UnityEngine;
using GameCore.HotUpdate;
using QuietToilet.Core;

namespace QuietToilet.Adapters;

/// <summary>
/// Adopts the game's sound table when the game has it, which is after the code loads,
/// then stops. It polls until the tables look settled, since they fill in over time.
/// </summary>
public sealed class QuietTicker : MonoBehaviour
{
    private const float PollSeconds = 2f;
    private const int MaxPolls = 60;
    private const int MaxLoggedFailures = 3;

    internal static IReadOnlyList<string> ActionKeywords = [];
    internal static IReadOnlyList<string> ExtraPaths = [];
    internal static Action<string> Log = _ => { };

    /// <summary>
    /// The most recently constructed instance. Rescan acts only on it and does nothing until one
    /// exists.
    /// </summary>
    private static QuietTicker? _current;

    private float _nextPoll;
    private int _polls;
    private int _failures;
    private int? _lastActionCount;

    /// <summary>
    /// IL2CPP-registered MonoBehaviours are created through this pointer constructor. Recording the
    /// instance here is how Rescan finds it.
    /// </summary>
    public QuietTicker(IntPtr pointer) : base(pointer) => _current = this;

    /// <summary>Tries again after a settings change, in case the game reread its tables since.</summary>
    internal static void Rescan()
    {
        var ticker = _current;
        if (ticker == null) return;
        // Resetting the count gives a rescan a full 60 polls. A zero next-poll time makes the very
        // next Update poll at once.
        ticker._polls = 0;
        ticker._nextPoll = 0f;
        ticker.enabled = true;
    }

    private void Update()
    {
        // Unscaled time keeps polling going even when the game's timeScale is zero.
        if (Time.unscaledTime < _nextPoll) return;
        _nextPoll = Time.unscaledTime + PollSeconds;
        // The first poll runs immediately and each later one about 2 s after the last, so the
        // 60th, and the give-up, comes about 118 s in.
        _polls++;

        if (TryAdopt()) { Finish(); return; }

        if (_polls < MaxPolls) return;

        Log($"the game's action tables never settled after {MaxPolls} polls, " +
            "muting by path keywords and ExtraEventPaths only");
        Finish();
    }

    private void Finish() => enabled = false;

    private bool TryAdopt()
    {
        try
        {
            // The previous poll's count is captured before it is overwritten, so settling compares
            // two consecutive reads. A null read stores null.
            var lastActionCount = _lastActionCount;
            var tables = GameTables.TryRead();
            _lastActionCount = tables?.Actions.Count;

            if (tables is not { } read) return false;

            // Toilet sounds are worked out on every read, since the settled check also weighs how
            // many toilet actions were found.
            var found = MuteRules.FindToiletSounds(read.Actions, read.Voices, ActionKeywords);
            if (!MuteRules.AreTablesSettled(lastActionCount, read.Actions.Count,
                    read.Voices.Count, found.ToiletActionIds.Count))
                return false;

            Adopt(found, read.Actions, read.Voices.Count);
            return true;
        }
        catch (Exception e)
        {
            // Forgetting the count means the next read is not compared against one taken before
            // the failure.
            _lastActionCount = null;
            _failures++;
            // Only the first three failures are logged. Later ones retry silently until the poll
            // limit.
            if (_failures <= MaxLoggedFailures)
                Log($"could not read the game's action tables yet, retrying (attempt {_failures}): {e}");
            return false;
        }
    }

    private static void Adopt(ToiletSounds found,
        IReadOnlyList<ActionSound> actions, int voiceCount)
    {
        // Installing the plan clears SoundGate's cached verdicts, so paths already judged are
        // judged again against it.
        var plan = MuteRules.Plan(found, ExtraPaths);
        SoundGate.MuteKnownPaths(plan);

        foreach (var action in actions.Where(a => found.ToiletActionIds.Contains(a.ActionId)))
            Log($"toilet action {action.ActionId}: {NamesOf(action)} sound={action.FmodPath ?? "none"}");

        Log($"read {actions.Count} actions and {voiceCount} voices; " +
            $"{found.ToiletActionIds.Count} toilet actions; muting [{string.Join(", ", plan.MutedPaths)}]");

        // Each entry pairs a path with the IDs of the actions that share it. Describe turns those
        // IDs into names.
        foreach (var (path, causes) in plan.Overridden)
            Log($"{path} muted anyway via ExtraEventPaths, so these go quiet too: {Describe(actions, causes)}");

        foreach (var (path, causes) in plan.LeftAlone)
            Log($"{path} left alone because these actions use it too: {Describe(actions, causes)}");
    }

    private static string Describe(IReadOnlyList<ActionSound> actions, IReadOnlyList<int> ids) =>
        string.Join("; ", actions.Where(a => ids.Contains(a.ActionId))
            .Select(a => $"{a.ActionId} ({NamesOf(a)})"));

    /// <summary>
    /// Null and blank name fields are dropped, so an action with a single name shows just that
    /// name.
    /// </summary>
    private static string NamesOf(ActionSound action) =>
        string.Join(" | ", action.Names.Where(n => !string.IsNullOrEmpty(n)));
}
