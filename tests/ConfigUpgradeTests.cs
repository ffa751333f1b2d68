/*
 * The upgrade step's rules: the version in a settings file's header, which files gain the
 * toilet-use sound, and how it is appended.
 */
using QuietToilet.Core;

namespace QuietToilet.Tests;

public sealed class ConfigUpgradeTests
{
    [Fact]
    public void WrittenByReadsTheVersionAtTheEndOfTheHeader()
    {
        Assert.Equal(new Version(0, 3, 0), ConfigUpgrade.WrittenBy("## Settings file was created by plugin Quiet Toilet v0.3.0"));
        Assert.Null(ConfigUpgrade.WrittenBy("## Settings file was created by plugin Quiet Toilet"));
        Assert.Null(ConfigUpgrade.WrittenBy(null));
    }

    [Theory]
    [InlineData(true, "0.3.0", true)]
    [InlineData(true, null, true)] // an unknown version counts as old
    [InlineData(true, "0.3.1", false)]
    [InlineData(false, null, false)] // a new file already has the default
    public void NeedsToiletUseSoundOnlyForExistingFilesOlderThan031(bool doesFileExist, string? writtenBy, bool needs) =>
        Assert.Equal(needs, ConfigUpgrade.NeedsToiletUseSound(doesFileExist, writtenBy == null ? null : Version.Parse(writtenBy)));

    [Fact]
    public void AppendPathKeepsAListThatHoldsThePathInAnotherLetterCase()
    {
        const string listed = "event:/a, EVENT:/MODEL/HUMAN/ZUOXIAJIUKAISHI";

        Assert.Equal(listed, ConfigUpgrade.AppendPath(listed, ConfigUpgrade.ToiletUseSound));
        Assert.Equal("event:/a,event:/b," + ConfigUpgrade.ToiletUseSound,
            ConfigUpgrade.AppendPath("event:/a, ,event:/b", ConfigUpgrade.ToiletUseSound));
    }
}
