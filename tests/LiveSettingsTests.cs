/*
 * Settings changed in game: applied at once with Exiled's Toolkit, saved for the next start
 * without it.
 */
namespace QuietToilet.Tests;

public sealed class LiveSettingsTests
{
    [Fact]
    public void WithTheToolkitAChangedSettingAppliesAtOnce()
    {
        using var game = new GameFolder();
        // The commands run in order, so the first music play comes before the keyword is set and
        // is heard, while the second, after it, is muted.
        var printed = game.Start(true, $"tables {game.WriteTables(JobTests.Tables)}", "wait 5",
            "play Play2dAction event:/music", "set Mute PathKeywords music", "play Play2dAction event:/music",
            "set Mute ActionKeywords eat", "wait 3",
            "set Diagnostics LogSoundsHeard true", "play Play2dAction event:/Model/Human/eat");

        Assert.DoesNotContain("Toolkit is not installed", printed);
        // Comparing the two positions checks that order within one run of the game.
        Assert.True(printed.IndexOf("heard event:/music", StringComparison.Ordinal)
            < printed.IndexOf("muted event:/music", StringComparison.Ordinal));
        Assert.Contains("toilet action 3: Eat | 吃饭 | Eating", game.Log);
        // This line only appears because LogSoundsHeard was switched on during the same run.
        Assert.Contains("MUTED event:/Model/Human/eat (via Play2dAction)", game.Log);
    }

    [Fact]
    public void WithoutTheToolkitAChangedSettingWaitsForTheNextStart()
    {
        using var game = new GameFolder();
        // Without the Toolkit, the setting changed here leaves the music play in this run heard.
        var printed = game.Start(false, "set Mute PathKeywords music", "play Play2dAction event:/music");

        Assert.Contains("Exiled's Toolkit is not installed, so settings are read once at start.", printed);
        Assert.Contains("heard event:/music via Play2dAction", printed);
        // A second start in the same folder reads the saved setting, so the identical play is now
        // muted.
        Assert.Contains("muted event:/music via Play2dAction", game.Start(false, "play Play2dAction event:/music"));
    }
}
