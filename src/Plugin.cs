/*
 * Sets up the mod at load: it binds four settings, opens the log, adds the toilet-use sound to
 * ExtraEventPaths in settings files older than 0.3.1, and installs the sound patches. The keyword
 * and path settings are parsed by MuteRules and handed to SoundGate and QuietTicker through two
 * callbacks. Each callback is given to OptionalLive.Watch together with the entries it reads.
 * ConfigUpgrade turns the file's first line into a version. The line is read before any
 * Config.Bind, because binding can save the file and rewrite that header.
 */
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using QuietToilet.Adapters;
using QuietToilet.Core;

namespace QuietToilet
{
    [BepInPlugin(Guid, "Quiet Toilet", Version)]
    [BepInDependency(OptionalLive.ToolkitGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BasePlugin
    {
        private const string Guid = "com.dev.lorrinex.quiettoilet";
        private const string Version = "0.3.2";

        public override void Load()
        {
            if (!OptionalLive.IsToolkitInstalled)
                Log.LogInfo(OptionalLive.MissingNote);

            // When the file is missing, writtenBy stays null and NeedsToiletUseSound returns
            // false, so a fresh config keeps the default ExtraEventPaths unchanged.
            var configPath = Path.Combine(Paths.ConfigPath, Guid + ".cfg");
            var doesFileExist = File.Exists(configPath);
            var writtenBy = doesFileExist ? ConfigUpgrade.WrittenBy(ReadFirstLine(configPath)) : null;

            // Keywords match as case-insensitive substrings of any of an action's names, through
            // MuteRules.IsToiletAction.
            var actionKeywords = Config.Bind("Mute", "ActionKeywords", "toilet,厕所,马桶,如厕,排便,大便,小便",
                "Any action whose name contains one of these words counts as using the toilet. "
                + "Its sound effects and character voice lines are muted, unless another action uses the same sound. "
                + "Separate words with commas.\n"
                + "名称中含有以下任一词语的动作都算作上厕所，这些动作的音效和角色语音都会被静音，"
                + "除非其他动作也使用同一个声音。多个词语用英文逗号分隔。");

            // ShouldMute tests these against every event path regardless of which action plays it,
            // so they mute even paths that other actions share.
            var pathKeywords = Config.Bind("Mute", "PathKeywords", "toilet,poop,fart,matong,cesuo,lashi,dabian,xiaobian",
                "Any sound whose event path contains one of these words is muted, wherever it plays. "
                + "Separate words with commas.\n"
                + "事件路径中含有以下任一词语的声音，无论在哪里播放都会被静音。多个词语用英文逗号分隔。");

            // The default already holds ToiletUseSound, so new files need no upgrade step.
            var extraPaths = Config.Bind("Mute", "ExtraEventPaths", ConfigUpgrade.ToiletUseSound,
                "Exact sound event paths to mute as well, separated by commas. "
                + "To find a path, set LogSoundsHeard to true, play the sound in game, "
                + "then copy its path (it starts with event:/) from BepInEx/quiet-toilet.log.\n"
                + "额外要静音的完整声音事件路径，用英文逗号分隔。"
                + "查找方法：把 LogSoundsHeard 设为 true，在游戏中让这个声音播放一次，"
                + "然后从 BepInEx/quiet-toilet.log 中复制它的路径（以 event:/ 开头）。");

            var isLoggingHeard = Config.Bind("Diagnostics", "LogSoundsHeard", false,
                new ConfigDescription(
                    "When true, each sound is written to BepInEx/quiet-toilet.log the first time it plays, "
                    + "marked as muted or heard. Turn it on to find a toilet sound that still plays.\n"
                    + "设为 true 时，每个声音第一次播放时都会写入 BepInEx/quiet-toilet.log，并注明已静音或未静音。"
                    + "想找出仍在播放的厕所声音时再打开。",
                    tags: ["ModManager.Advanced"]));

            var log = new QuietLog(Log, Path.Combine(Paths.BepInExRootPath, "quiet-toilet.log"));
            log.TrimIfLarge();
            log.Write($"===== Quiet Toilet {Version} started");
            // Runs after binding, so extraPaths.Value holds the player's saved list, which
            // AppendPath only extends. Example: a header ending v0.3.0 gives 0.3.0 < 0.3.1, so the
            // path is added, while v0.3.1 or no file skips it.
            if (ConfigUpgrade.NeedsToiletUseSound(doesFileExist, writtenBy))
                AddToiletUseSound(extraPaths, log);

            // Set before the Watch calls below, whose callbacks reach QuietTicker and SoundGate.
            QuietTicker.Log = log.Write;
            SoundGate.Apply(new Harmony(Guid), log.Write, log.WriteFileOnly);

            // The lists are parsed again from the current entry values on each call, so the path
            // keywords and the logging flag reach SoundGate together.
            OptionalLive.Watch(() => SoundGate.Configure(MuteRules.ParseList(pathKeywords.Value), isLoggingHeard.Value),
                pathKeywords, isLoggingHeard);
            // Action keywords and extra paths both go through UseToiletWords, which also rebuilds
            // the plan of known paths.
            OptionalLive.Watch(() => UseToiletWords(MuteRules.ParseList(actionKeywords.Value),
                MuteRules.ParseList(extraPaths.Value)),
                actionKeywords, extraPaths);

            AddComponent<QuietTicker>();
        }

        /// <summary>
        /// Returns null when the file cannot be read, and WrittenBy treats that as an unknown
        /// version, so an existing file is still upgraded.
        /// </summary>
        private static string ReadFirstLine(string path)
        {
            try { return File.ReadLines(path).FirstOrDefault(); }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }

        /// <summary>
        /// Writes the entry only when AppendPath added something, so a list that already holds the
        /// path in any letter case leaves both the file and the log untouched.
        /// </summary>
        private static void AddToiletUseSound(ConfigEntry<string> extraPaths, QuietLog log)
        {
            var upgraded = ConfigUpgrade.AppendPath(extraPaths.Value, ConfigUpgrade.ToiletUseSound);
            if (upgraded == extraPaths.Value)
                return;

            extraPaths.Value = upgraded;
            log.Write($"added {ConfigUpgrade.ToiletUseSound} to ExtraEventPaths "
                + "in the existing config");
        }

        /// <summary>
        /// Plans from ToiletSounds.None, so the MutePlan given to SoundGate holds only the extra
        /// paths. The new lists are stored on QuietTicker before Rescan is called.
        /// </summary>
        private static void UseToiletWords(IReadOnlyList<string> actionKeywords, IReadOnlyList<string> extraPaths)
        {
            QuietTicker.ActionKeywords = actionKeywords;
            QuietTicker.ExtraPaths = extraPaths;
            SoundGate.MuteKnownPaths(MuteRules.Plan(ToiletSounds.None, extraPaths));
            QuietTicker.Rescan();
        }
    }
}

namespace QuietToilet.Core
{
    /// <summary>
    /// Decides whether an existing settings file should gain ToiletUseSound, judging the file's age
    /// from its first line.
    /// </summary>
    public static class ConfigUpgrade
    {
        // Added in 0.3.1. Configs written before then do not mute it.
        public const string ToiletUseSound = "event:/Model/Human/zuoxiajiukaishi";
        public static readonly Version ToiletUseSoundAdded = new(0, 3, 1);

        // The settings file keeps a header comment from the version that created it.
        // This reads that line, because those files say nothing about the version in any other way.
        private static readonly Regex HeaderVersion = new(@"\bv(\d+\.\d+(?:\.\d+)?)\s*$");

        /// <summary>
        /// Example: a line ending "v0.3.0" yields 0.3.0, while a null line or one without a
        /// trailing vN.N or vN.N.N yields null.
        /// </summary>
        public static Version WrittenBy(string firstLine)
        {
            var match = HeaderVersion.Match(firstLine ?? "");
            return match.Success && Version.TryParse(match.Groups[1].Value, out var version)
                ? version : null;
        }

        /// <summary>
        /// An unversioned or unreadable header counts as old, so an existing file is upgraded when
        /// in doubt, and a missing file never is.
        /// </summary>
        public static bool NeedsToiletUseSound(bool doesFileExist, Version writtenBy) =>
            doesFileExist && (writtenBy == null || writtenBy < ToiletUseSoundAdded);

        // The list already in the file is the player's own. It is appended to, never rewritten.
        public static string AppendPath(string csv, string path)
        {
            // When the path is already present, csv is returned as given (empty for null), so the
            // caller's equality check sees no change. Otherwise the trimmed, blank-free entries
            // are joined with the path at the end, e.g. "a, ,b" plus p gives "a,b,p".
            var paths = MuteRules.ParseList(csv);
            return paths.Contains(path, StringComparer.OrdinalIgnoreCase) ? csv ?? "" : string.Join(",", [.. paths, path]);
        }
    }
}
