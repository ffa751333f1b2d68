/*
 * The mute rules: which paths the toilet actions own, how extra paths override shared ones, path
 * keywords, and when the game's tables count as settled.
 */
using QuietToilet.Core;

namespace QuietToilet.Tests;

public sealed class MuteRulesTests
{
    private static readonly string[] ToiletWords = ["toilet"];

    // Action 1 is a toilet action; action 2 shares its voice path, in another letter case.
    private static readonly ActionSound[] Actions =
    [
        new(1, ["Use toilet", ""], "event:/squat"),
        new(2, ["Dress", null], "event:/CLOTH"),
    ];

    private static readonly VoiceSound[] Voices = [new(1, "event:/sigh"), new(1, "event:/cloth"), new(2, "")];

    [Fact]
    public void FindToiletSoundsSetsAsideAPathThatAnotherActionPlays()
    {
        var found = MuteRules.FindToiletSounds(Actions, Voices, ToiletWords);

        Assert.Equal([1], found.ToiletActionIds);
        Assert.Equal(["event:/sigh", "event:/squat"], found.MutedPaths.Order());
        Assert.Equal([2], found.SharedWith["event:/cloth"]);
    }

    [Fact]
    public void PlanMutesASharedPathOnlyWhenItIsListed()
    {
        var found = MuteRules.FindToiletSounds(Actions, Voices, ToiletWords);

        var listed = MuteRules.Plan(found, ["EVENT:/Cloth", "event:/extra"]);
        Assert.Contains("event:/cloth", listed.MutedPaths);
        Assert.Contains("event:/extra", listed.MutedPaths);
        Assert.Equal([2], listed.Overridden["event:/cloth"]);
        Assert.Empty(listed.LeftAlone);

        var unlisted = MuteRules.Plan(found, []);
        Assert.DoesNotContain("event:/cloth", unlisted.MutedPaths);
        Assert.Equal([2], unlisted.LeftAlone["event:/cloth"]);
    }

    [Fact]
    public void ShouldMuteMatchesPathKeywordsInAnyLetterCase()
    {
        var plan = MuteRules.Plan(ToiletSounds.None, []);

        Assert.True(MuteRules.ShouldMute("event:/SFX/PoopSplash", plan, ["poop"]));
        Assert.False(MuteRules.ShouldMute("event:/sfx/door", plan, ["poop"]));
        Assert.False(MuteRules.ShouldMute(" ", MuteRules.Plan(ToiletSounds.None, [" "]), [" "]));
    }

    [Theory]
    [InlineData(null, 5, 3, 1, false)] // the first read has nothing to compare with
    [InlineData(4, 5, 3, 1, false)] // the action table still grows
    [InlineData(5, 5, 0, 1, false)] // no voices yet
    [InlineData(5, 5, 3, 0, false)] // no toilet action found
    [InlineData(5, 5, 3, 1, true)]
    public void AreTablesSettledWantsTwoEqualReadsWithVoicesAndAToiletAction(int? previous, int actions, int voices,
        int toiletActions, bool isSettled) =>
        Assert.Equal(isSettled, MuteRules.AreTablesSettled(previous, actions, voices, toiletActions));
}
