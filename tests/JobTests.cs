/*
 * Each in-game job, from a start of the plug-in through the loader stand-in in a fresh game
 * folder: settings and log, the config upgrade, the hooks, muting by path keyword, by extra path
 * and by the game's tables, the heard-sound log, and the log trim.
 */
using QuietToilet.Core;

namespace QuietToilet.Tests;

/// <summary>
/// Each test makes its own GameFolder and starts through Initialize, so settings, log, loader and
/// game state from one test never reach another.
/// </summary>
public sealed class JobTests
{
    /// <summary>
    /// The header has no version so each test can add the one its file claims, and the upgrade
    /// reads that version from the end of this line.
    /// </summary>
    private const string Header = "## Settings file was created by plugin Quiet Toilet";

    /// <summary>
    /// The order matters because EveryRouteIsHooked compares this array with the hook lines in log
    /// order, and each name is also a route the host's play command accepts.
    /// </summary>
    internal static readonly string[] Routes =
    [
        "Play2dAction", "PlayBattle3dAction", "PlayBattle3dActionFollow", "PlayEnv3dAction", "GetOrCreateInstance",
        "PlayOneShot", "PlayOneShotAttached",
    ];

    // Action 1 is a toilet action by its fourth name only; action 2 shares one of its voice lines.
    internal static readonly string[] Tables =
    [
        "action\t1\tSit down\t坐下\tSitting\t正在如厕\tevent:/Model/Human/squat",
        "action\t2\tDress\t穿衣\t\t\tevent:/Voice/cloth",
        "action\t3\tEat\t吃饭\tEating\t\tevent:/Model/Human/eat",
        "voice\t1\tevent:/Voice/sigh",
        "voice\t1\tevent:/Voice/cloth",
        "voice\t3\t",
    ];

    [Fact]
    public void ANewGameFolderGetsTheDefaultSettingsAndAStartLine()
    {
        using var game = new GameFolder();
        // No commands are needed, because loading the plug-in binds every setting and each Bind
        // saves the whole file with its header.
        game.Start(false);

        var config = File.ReadAllLines(game.ConfigPath);
        Assert.Equal(Header + " v0.3.2", config[0]);
        Assert.Contains("ActionKeywords = toilet,厕所,马桶,如厕,排便,大便,小便", config);
        Assert.Contains("PathKeywords = toilet,poop,fart,matong,cesuo,lashi,dabian,xiaobian", config);
        Assert.Contains("ExtraEventPaths = event:/Model/Human/zuoxiajiukaishi", config);
        Assert.Contains("LogSoundsHeard = False", config);
        Assert.Contains("===== Quiet Toilet 0.3.2 started", game.Log);
    }

    [Theory]
    [InlineData(" v0.3.0", true)]
    [InlineData(" v0.3.1", false)]
    public void AnOlderConfigGainsTheToiletUseSound(string version, bool isUpgraded)
    {
        using var game = new GameFolder();
        game.WriteConfig(Header + version, "[Mute]", "ExtraEventPaths = event:/mine");
        game.Start(false);

        // AppendPath joins with a bare comma, so event:/mine becomes event:/mine followed by a
        // comma and the toilet-use path, with no space.
        var paths = isUpgraded ? "event:/mine," + ConfigUpgrade.ToiletUseSound : "event:/mine";
        Assert.Contains("ExtraEventPaths = " + paths, File.ReadAllLines(game.ConfigPath));
        Assert.Equal(isUpgraded, game.Log.Contains($"added {ConfigUpgrade.ToiletUseSound} to ExtraEventPaths in the existing config"));
    }

    [Fact]
    public void EveryRouteIsHooked()
    {
        using var game = new GameFolder();
        game.Start(false);

        // This keeps the text after the last dot of each hook line, so a line ending in
        // FmodManager.Play2dAction yields Play2dAction.
        var hooked = game.Log.Split('\n').Where(line => line.Contains(" hooked ")).Select(line => line.Split('.')[^1].Trim());
        Assert.Equal(Routes, hooked);
    }

    [Fact]
    public void APathKeywordMutesThePathOnEveryRouteInAnyLetterCase()
    {
        using var game = new GameFolder();
        // PoopSplash holds the default keyword poop only in another letter case, and door holds no
        // keyword, so a route that mutes everything or nothing fails.
        var printed = game.Start(false,
            [.. Routes.SelectMany(route => new[] { $"play {route} event:/SFX/PoopSplash", $"play {route} event:/sfx/door" })]);

        foreach (var route in Routes)
        {
            Assert.Contains($"muted event:/SFX/PoopSplash via {route}", printed);
            Assert.Contains($"heard event:/sfx/door via {route}", printed);
        }
    }

    [Fact]
    public void AnExtraEventPathIsMutedInAnyLetterCase()
    {
        using var game = new GameFolder();
        // The played path differs from the default extra path event:/Model/Human/zuoxiajiukaishi
        // only in letter case.
        var printed = game.Start(false, "play Play2dAction event:/model/human/ZUOXIAJIUKAISHI");

        Assert.Contains("muted event:/model/human/ZUOXIAJIUKAISHI via Play2dAction", printed);
    }

    [Theory]
    [InlineData("event:/other", "heard", "event:/Voice/cloth left alone because these actions use it too: 2 (Dress | 穿衣)")]
    [InlineData("EVENT:/voice/CLOTH", "muted", "event:/Voice/cloth muted anyway via ExtraEventPaths, so these go quiet too: 2 (Dress | 穿衣)")]
    public void TheTablesMuteWhatOnlyToiletActionsPlay(string extraPaths, string shared, string sharedLine)
    {
        using var game = new GameFolder();
        game.WriteConfig(Header + " v0.3.2", "[Mute]", "ExtraEventPaths = " + extraPaths);
        // The written ExtraEventPaths replaces the default list, and wait 5 runs ten frames of 0.5
        // s so the ticker can adopt the filled tables before the plays.
        var printed = game.Start(false, $"tables {game.WriteTables(Tables)}", "wait 5",
            "play Play2dAction event:/Model/Human/squat", "play PlayOneShot event:/Voice/sigh",
            "play PlayOneShot event:/Voice/cloth", "play Play2dAction event:/Model/Human/eat", "wait 10");

        // Squat is action 1's own sound and sigh is a voice line of action 1 alone, so both go
        // quiet, while eat belongs only to action 3 and stays heard.
        Assert.Contains("muted event:/Model/Human/squat", printed);
        Assert.Contains("muted event:/Voice/sigh", printed);
        // Cloth is voiced for action 1 but is also action 2's own sound, so only a matching extra
        // path mutes it.
        Assert.Contains($"{shared} event:/Voice/cloth", printed);
        Assert.Contains("heard event:/Model/Human/eat", printed);
        // The count of 3 voices includes action 3's row with an empty path, which the host stores
        // as null.
        Assert.Contains(sharedLine, game.Log);
        // Found once: the ticker stops after it adopts the tables.
        Assert.Single(game.Log.Split('\n'), line => line.Contains("read 3 actions and 3 voices; 1 toilet actions"));
    }

    [Fact]
    public void WithNoToiletActionTheTickerGivesUpAfterAboutTwoMinutes()
    {
        using var game = new GameFolder();
        game.WriteConfig(Header + " v0.3.2", "[Diagnostics]", "LogSoundsHeard = true");
        // Tables[1..] drops action 1, leaving no toilet action, and wait 100 runs 200 half-second
        // frames. LogSoundsHeard is on so that the marker's play writes a line the give-up line
        // can be ordered against.
        game.Start(false, $"tables {game.WriteTables(Tables[1..])}", "wait 100", "play Play2dAction event:/marker", "wait 20");

        var log = game.Log;
        var gaveUp = log.IndexOf("the game's action tables never settled after 60 polls", StringComparison.Ordinal);
        // The give-up line must follow the marker, which plays at 100 s of unscaled time, and the
        // last wait takes the clock to 120 s.
        Assert.InRange(gaveUp, log.IndexOf("heard event:/marker", StringComparison.Ordinal) + 1, log.Length);
    }

    [Fact]
    public void LogSoundsHeardLogsEachPathOnceUntilItsVerdictChanges()
    {
        using var game = new GameFolder();
        game.WriteConfig(Header + " v0.3.2", "[Diagnostics]", "LogSoundsHeard = true");
        string[] plays = ["play Play2dAction event:/sfx/poop", "play PlayOneShot event:/sfx/door", "play Play2dAction event:/Model/Human/squat"];
        // Adopting the tables installs a new plan, under which squat turns muted.
        game.Start(false, [.. plays, .. plays, $"tables {game.WriteTables(Tables)}", "wait 5", .. plays]);

        var lines = game.Log.Split('\n');
        // Nine plays must leave four lines: poop muted by keyword and door heard, once each, and
        // squat heard once and muted once.
        Assert.Single(lines, line => line.Contains("MUTED event:/sfx/poop (via Play2dAction)"));
        Assert.Single(lines, line => line.Contains("heard event:/sfx/door (via PlayOneShot)"));
        Assert.Single(lines, line => line.Contains("heard event:/Model/Human/squat (via Play2dAction)"));
        Assert.Single(lines, line => line.Contains("MUTED event:/Model/Human/squat (via Play2dAction)"));
    }

    [Fact]
    public void ALogOverOneMebibyteIsCutToItsNewestWholeLines()
    {
        using var game = new GameFolder();
        Directory.CreateDirectory(Path.GetDirectoryName(game.LogPath)!);
        // 80,000 lines of 21 characters plus a line break make about 1.7 MB, well over one
        // mebibyte.
        File.WriteAllLines(game.LogPath, Enumerable.Range(0, 80_000).Select(i => $"{i:D7} an older line"));
        game.Start(false);

        var lines = File.ReadAllLines(game.LogPath);
        // About 200 KiB should remain, made of the kept old lines plus this start's own log lines.
        Assert.InRange(new FileInfo(game.LogPath).Length, 195 * 1024, 210 * 1024);
        // A cut in the middle of a line would leave a partial first line that fails this pattern.
        Assert.Matches(@"^\d{7} an older line$", lines[0]);
        // The newest old line must survive, so the trim drops lines from the front of the file.
        Assert.Equal("0079999 an older line", lines.Last(line => line.EndsWith("an older line")));
    }
}
