using Synevan.Bible.DataObjects.Reading;

namespace Synevan.Bible.Tests.DataObjects;

public class VerseReferenceTests
{
    [Fact]
    public void ParseReadsLinkCodesBackWithSortedDistinctVerses()
    {
        var parsed = VerseReference.Parse(" JHN.3.18,16-17,17 ")!;
        Assert.Equal(("jhn", 3), (parsed.Book, parsed.Chapter));
        Assert.Equal([16, 17, 18], parsed.Verses);

        // ':' stands for '.', and no verse part means the whole chapter.
        Assert.Equal([5], VerseReference.Parse("RUB.46:5")!.Verses);
        Assert.Empty(VerseReference.Parse("1CO.13")!.Verses);
        // A range that ends at the largest verse number ends there.
        Assert.Equal([int.MaxValue - 1, int.MaxValue], VerseReference.Parse("JHN.3.2147483646-2147483647")!.Verses);

        // What ToLinkCode writes, Parse reads back.
        var link = VerseReference.ToLinkCode("rom", 8, [28, 1, 2, 3]);
        Assert.Equal("ROM.8.1-3,28", link);
        Assert.Equal([1, 2, 3, 28], VerseReference.Parse(link)!.Verses);
    }

    [Theory]
    [InlineData("")]
    [InlineData("GEN")]           // no chapter
    [InlineData("G.1")]           // book code too short
    [InlineData("123.1")]         // book code without a letter
    [InlineData("GEN.0")]         // chapters count from 1
    [InlineData("GEN.1.5-3")]     // range ends before it starts
    [InlineData("GEN.1.1-2-3")]   // not a range
    [InlineData("GEN.1.1-201")]   // more than MaxVerses in one range
    [InlineData("GEN.1.1-150,151-201")] // more than MaxVerses in all
    [InlineData("GEN.1.,,")]      // a verse part with no verses
    [InlineData("GEN.1.2.3")]     // too many parts
    public void ParseRefusesWhatIsNotAReference(string value) => Assert.Null(VerseReference.Parse(value));
}
