/*
 * Copies the game's action and voice tables from the ConfigManager singleton into plain
 * ActionSound and VoiceSound lists for the mute rules. It returns null until the manager exists
 * and both tables hold rows.
 */
using GameCore.HotUpdate;
using QuietToilet.Core;

namespace QuietToilet.Adapters;

/// <summary>Reads the game's own action and voice tables. Every value comes from the assets.</summary>
internal static class GameTables
{
    /// <summary>
    /// Null until the game has the tables the mod needs. They load over a few seconds at
    /// start, so the caller waits and tries again rather than give up on the first look.
    /// </summary>
    public static (List<ActionSound> Actions, List<VoiceSound> Voices)? TryRead()
    {
        // Checked before Instance is read, so an early poll returns null.
        if (!BaseSingleton<ConfigManager>.IsInstanceCreated)
            return null;

        var configManager = BaseSingleton<ConfigManager>.Instance;
        var actionTable = configManager?._Config_Action_Dict;
        var voiceTable = configManager?._Config_ActionVoice_Dict;
        // Both tables must be present and non-empty. One filled table with the other still empty
        // counts as not loaded.
        if (actionTable is not { Count: > 0 } || voiceTable is not { Count: > 0 })
            return null;

        var actions = new List<ActionSound>();
        var voices = new List<VoiceSound>();

        // We cannot use .ToList() on Il2Cpp Dictionary.Values, so copy by hand.
        var actionRows = actionTable.GetEnumerator();
        while (actionRows.MoveNext())
        {
            var action = actionRows.Current.Value;
            // Null rows are skipped, so the list counts can be lower than the table counts.
            if (action != null)
                actions.Add(new ActionSound(action.ID,
                    [action.Name, action.Name_Local, action.NameDoing, action.NameDoing_Local],
                    action.FmodPath));
        }

        var voiceRows = voiceTable.GetEnumerator();
        while (voiceRows.MoveNext())
        {
            var voice = voiceRows.Current.Value;
            if (voice != null) voices.Add(new VoiceSound(voice.ActionID, voice.FmodPath));
        }

        return (actions, voices);
    }
}
