/*
 * Works out which FMOD events to mute from lists of action and voice sounds. FindToiletSounds
 * marks the actions whose names hold a keyword and collects every path those actions and their
 * voices play. It then sets aside each path that another action also plays. Plan adds the player's
 * exact paths and mutes a shared path only when it is listed there. ShouldMute checks a single
 * event path against the plan and the path keywords. All path comparisons ignore letter case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuietToilet.Core;

// ToiletActionIds: actions whose name carries a toilet word.
// MutedPaths:      the FMOD events those actions play that no other action plays.
// SharedWith:      paths one of those actions plays that some other action plays too, mapped to those action ids.
public sealed record ToiletSounds(IReadOnlyList<int> ToiletActionIds, IReadOnlySet<string> MutedPaths,
    IReadOnlyDictionary<string, IReadOnlyList<int>> SharedWith)
{
    // Nothing is known yet.
    public static ToiletSounds None { get; } = new(
        Array.Empty<int>(),
        new HashSet<string>(StringComparer.OrdinalIgnoreCase),
        new Dictionary<string, IReadOnlyList<int>>(StringComparer.OrdinalIgnoreCase));
}

// What gets muted. Built again whenever a keyword or an extra path changes.
// Overridden: shared paths that are muted anyway because they are listed in ExtraEventPaths.
// LeftAlone:  shared paths that keep playing.
public sealed class MutePlan
{
    /// <summary>
    /// Copies the paths into a case-insensitive set, so an extra path matches whatever case it was
    /// typed in.
    /// </summary>
    internal MutePlan(IEnumerable<string> mutedPaths, IReadOnlyDictionary<string, IReadOnlyList<int>> overridden,
        IReadOnlyDictionary<string, IReadOnlyList<int>> leftAlone)
    {
        MutedPaths = new HashSet<string>(mutedPaths, StringComparer.OrdinalIgnoreCase);
        Overridden = overridden;
        LeftAlone = leftAlone;
    }

    public IReadOnlySet<string> MutedPaths { get; }
    public IReadOnlyDictionary<string, IReadOnlyList<int>> Overridden { get; }
    public IReadOnlyDictionary<string, IReadOnlyList<int>> LeftAlone { get; }
}

/// <summary>
/// Every input comes in as an argument, and nothing is stored between calls.
/// </summary>
public static class MuteRules
{
    // The words in a config entry. Blank entries and spaces around a word are left out.
    public static IReadOnlyList<string> ParseList(string csv) =>
        (csv ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// An empty keyword list matches nothing.
    /// </summary>
    public static bool IsToiletAction(ActionSound action, IReadOnlyList<string> actionKeywords) =>
        action.Names.Any(name => ContainsAny(name, actionKeywords));

    public static ToiletSounds FindToiletSounds(IReadOnlyList<ActionSound> actions, IReadOnlyList<VoiceSound> voices,
        IReadOnlyList<string> actionKeywords)
    {
        // A set, so an action listed more than once counts once.
        var toiletIds = actions
            .Where(action => IsToiletAction(action, actionKeywords))
            .Select(action => action.ActionId)
            .ToHashSet();

        // Action and voice sounds are pooled as (id, path) pairs. Blank paths are dropped, so an
        // action with no sound adds nothing.
        var sounds = actions.Select(action => (ActionId: action.ActionId, Path: action.FmodPath))
            .Concat(voices.Select(voice => (ActionId: voice.ActionId, Path: voice.FmodPath)))
            .Where(sound => !string.IsNullOrWhiteSpace(sound.Path))
            .ToList();

        // Every path played by a toilet action or its voices, before the shared ones are taken
        // out.
        var toiletPaths = PathsWhere(sounds, sound => toiletIds.Contains(sound.ActionId));

        // Example: if toilet action 3 and action 7 both play path P, P maps to [7]. Ids are
        // distinct and sorted.
        var sharedWith = sounds
            .Where(sound => !toiletIds.Contains(sound.ActionId) && toiletPaths.Contains(sound.Path))
            .GroupBy(sound => sound.Path, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key,
                group => (IReadOnlyList<int>)group.Select(sound => sound.ActionId).Distinct().OrderBy(id => id).ToList(),
                StringComparer.OrdinalIgnoreCase);

        // Taken out only after grouping, so P leaves MutedPaths but stays in SharedWith for Plan
        // to decide.
        toiletPaths.ExceptWith(sharedWith.Keys);

        return new ToiletSounds(toiletIds.OrderBy(id => id).ToList(), toiletPaths, sharedWith);
    }

    // `MutedPaths` is the list of everything to mute. It contains both default and extra paths.
    // `Overridden` keeps the ids that share each extra path.
    public static MutePlan Plan(ToiletSounds found, IReadOnlyList<string> extraPaths)
    {
        // A case-insensitive set, so duplicate extras collapse into one.
        var extras = new HashSet<string>(extraPaths, StringComparer.OrdinalIgnoreCase);
        // Each shared path lands in exactly one of Overridden or LeftAlone, depending on whether
        // it is listed.
        var overridden = SharedWhere(found, path => extras.Contains(path));
        var leftAlone = SharedWhere(found, path => !extras.Contains(path));

        // Extras are muted whether or not any action plays them, and the constructor's set absorbs
        // any overlap with the found paths.
        return new MutePlan(found.MutedPaths.Concat(extras), overridden, leftAlone);
    }

    // `previousActionCount` comes from the previous scan.
    public static bool AreTablesSettled(int? previousActionCount, int actionCount, int voiceCount,
        int toiletActionCount) =>
        actionCount > 0 && voiceCount > 0 && previousActionCount == actionCount && toiletActionCount > 0;

    /// <summary>
    /// A blank path is never muted. Example: with the keyword poop, a path containing "Poop" is
    /// muted even if no action plays it.
    /// </summary>
    public static bool ShouldMute(string eventPath, MutePlan plan, IReadOnlyList<string> pathKeywords) =>
        !string.IsNullOrWhiteSpace(eventPath) && (plan.MutedPaths.Contains(eventPath) || ContainsAny(eventPath, pathKeywords));

    /// <summary>
    /// Case-insensitive, so paths that differ only in letter case count as one.
    /// </summary>
    private static HashSet<string> PathsWhere(IEnumerable<(int ActionId, string Path)> sounds,
        Func<(int ActionId, string Path), bool> predicate) =>
        sounds.Where(predicate).Select(sound => sound.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Only the keys are filtered, and each path's list of ids is kept as it was.
    /// </summary>
    private static IReadOnlyDictionary<string, IReadOnlyList<int>> SharedWhere(ToiletSounds found, Func<string, bool> isPicked) =>
        found.SharedWith
            .Where(shared => isPicked(shared.Key))
            .ToDictionary(shared => shared.Key, shared => shared.Value, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Null text never matches, and the first keyword that matches returns early.
    /// </summary>
    private static bool ContainsAny(string text, IReadOnlyList<string> keywords)
    {
        if (text == null)
            return false;

        for (var i = 0; i < keywords.Count; i++)
        {
            if (text.Contains(keywords[i], StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }
}
