/*
 * Checks that ToPaddedText pads to two characters with a leading zero and leaves "-5" as it is. It
 * also checks that ToPaddedText and ToCachedText each hand back the same string instance for a
 * value they have seen.
 */
using Xunit;

public class NumberTextTests
{
    [Fact]
    public void PadsToTwoCharactersAndCachesPerValue()
    {
        Assert.Equal("05", NumberText.ToPaddedText(5));
        Assert.Equal("12", NumberText.ToPaddedText(12));
        Assert.Equal("-5", NumberText.ToPaddedText(-5));
        Assert.Same(NumberText.ToPaddedText(5), NumberText.ToPaddedText(5));

        Assert.Equal("12345", NumberText.ToCachedText(12345));
        Assert.Same(NumberText.ToCachedText(12345), NumberText.ToCachedText(12345));
    }
}
