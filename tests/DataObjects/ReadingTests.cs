/*
 * Unit tests for the in-memory reading types. They cover the add and merge rules of
 * ReadingHistory, the highlight, note, bookmark and merge rules of MarkBook, the choice of a
 * passage for each day in DailyVerses, and the lookups in BibleCanon. Every value is built inside
 * its own test, so no services or shared state are involved.
 */
using Synevan.Bible.DataObjects.Reading;

namespace Synevan.Bible.Tests.DataObjects;

public class ReadingTests
{
    /// <summary>
    /// Builds a history entry with the version label "BSB", 50 as the fifth argument and "book
    /// chapter" as the title. Two calls with the same arguments give entries that the assertions
    /// treat as equal.
    /// </summary>
    private static ReadingHistoryEntry Entry(string book, int chapter, int? verse = null, string translation = "official:eng_bsb")
        => new(translation, "BSB", book, chapter, 50, $"{book} {chapter}", verse);

    [Fact]
    public void HistoryAddPutsTheNewestFirstAndMovesAChapterReadAgainUpWithItsVerse()
    {
        IReadOnlyList<ReadingHistoryEntry> history = [Entry("gen", 1), Entry("jhn", 3), Entry("rom", 8)];

        // Trace: [gen 1, jhn 3, rom 8] plus JHN 3:16 gives [JHN 3:16, gen 1, rom 8]. The book code
        // matches regardless of case, so the old jhn 3 entry is removed, and the new entry moves
        // to the front with its verse and its own spelling of the code.
        var added = ReadingHistory.Add(history, Entry("JHN", 3, 16));

        Assert.Equal([Entry("JHN", 3, 16), Entry("gen", 1), Entry("rom", 8)], added);
        // The same chapter in another translation is another entry.
        Assert.Equal(4, ReadingHistory.Add(added, Entry("gen", 1, null, "official:eng_kjv")).Count);
    }

    [Fact]
    public void HistoryMergeKeepsTheHistoryFirstAndAddsOnlyChaptersItLacks()
    {
        IReadOnlyList<ReadingHistoryEntry> history = [Entry("gen", 1), Entry("jhn", 3)];

        // jhn 3:9 is dropped because the history already has jhn 3, and the history's entry
        // without a verse is kept. Only the first act 2 is added, and the null entry is skipped,
        // so the result has three entries.
        var merged = ReadingHistory.Merge(history, [Entry("jhn", 3, 9), Entry("act", 2), Entry("act", 2, 4), null!]);

        Assert.Equal([Entry("gen", 1), Entry("jhn", 3), Entry("act", 2)], merged);
    }

    [Fact]
    public void MarkBookHighlightsSetsAndClearsNotesAndRemoves()
    {
        var book = new MarkBook();
        var at = DateTimeOffset.UnixEpoch;

        Assert.True(book.Highlight("JHN", 3, [16, 17], "yellow", "marker", at));
        // The same colour and style on the same verses reports no change, even with a later time
        // and the book code in another case.
        Assert.False(book.Highlight("jhn", 3, [16, 17], "yellow", "marker", at.AddDays(1)));
        Assert.Equal([16, 17], book.ForChapter("jhn", 3).Select(m => m.Verse));
        Assert.Equal("yellow", book.Find("jhn", 3, 17)?.Colour);

        Assert.True(book.SetNote("jhn", 3, 16, "Love", at));
        // A note of only whitespace clears the note and counts as a change. Verse 16 keeps its
        // mark because its highlight is still there.
        Assert.True(book.SetNote("jhn", 3, 16, " ", at));
        Assert.Null(book.Find("jhn", 3, 16)!.Note);
        // A verse left with nothing on it has no mark.
        Assert.True(book.SetNote("jhn", 3, 18, "Note", at));
        Assert.True(book.SetNote("jhn", 3, 18, null, at));
        Assert.Null(book.Find("jhn", 3, 18));

        // Removing verse 17 a second time returns false. Only verse 16 is left, because verse 18
        // was dropped when its note was cleared.
        Assert.True(book.Remove("jhn", 3, 17));
        Assert.False(book.Remove("jhn", 3, 17));
        Assert.Single(book.All);
    }

    [Fact]
    public void MarkBookTogglesBookmarksOnUnlessEveryVerseHasOne()
    {
        var book = new MarkBook();
        book.ToggleBookmark("psa", 23, [1], DateTimeOffset.UnixEpoch);

        // Verse 2 had no bookmark, so both verses are turned on. On the next toggle both already
        // have one, so both are cleared, and with nothing else on them their marks disappear.
        Assert.True(book.ToggleBookmark("psa", 23, [1, 2], DateTimeOffset.UnixEpoch));
        Assert.All(book.ForChapter("psa", 23), m => Assert.True(m.Bookmark));

        Assert.True(book.ToggleBookmark("psa", 23, [1, 2], DateTimeOffset.UnixEpoch));
        Assert.Empty(book.All);
    }

    [Fact]
    public void MarkBookMergeTakesNewAndLaterMarksAndCountsThem()
    {
        var book = new MarkBook();
        var at = DateTimeOffset.UnixEpoch.AddDays(10);
        book.Highlight("rom", 8, [28], "blue", "marker", at);
        VerseMark mark(int verse, DateTimeOffset updated) => new("ROM", 8, verse, "pink", "underline", null, false, updated);

        // The count is 2. Verse 28 with a later time replaces blue, verse 29 is new, the earlier
        // verse 28 is ignored, verse 30 has nothing on it and the null is skipped. Merging the
        // book's own marks then changes nothing.
        Assert.Equal(2, book.Merge([mark(28, at.AddDays(1)), mark(29, at), mark(28, at.AddDays(-1)),
            new("rom", 8, 30, null, null, null, false, at), null!]));
        Assert.Equal("pink", book.Find("rom", 8, 28)?.Colour);
        Assert.Equal(0, book.Merge(book.All.ToList()));
    }

    [Fact]
    public void DailyVersesGiveOnePassageADayAndAnotherForEachAttempt()
    {
        var day = new DateOnly(2025, 3, 14);

        Assert.Equal(DailyVerses.ForDay(day, 0), DailyVerses.ForDay(day, 0));
        // Attempts 0 to 9 on one day give ten different passages, while the same day and attempt
        // always give the same one.
        Assert.Equal(10, Enumerable.Range(0, 10).Select(i => DailyVerses.ForDay(day, i)).Distinct().Count());
        Assert.NotEqual(DailyVerses.ForDay(day, 0), DailyVerses.ForDay(day.AddDays(1), 0));
    }

    [Theory]
    [InlineData("mal", false, 4)]
    [InlineData("Mat", true, 28)]
    [InlineData("xyz", false, 0)]
    public void BibleCanonKnowsTestamentAndChaptersInAnyCase(string code, bool newTestament, int chapters)
    {
        Assert.Equal(newTestament, BibleCanon.IsNewTestament(code));
        // The code lookup ignores case. An unknown code gives false and 0 chapters rather than an
        // error.
        Assert.Equal(chapters, BibleCanon.ChapterCount(code));
    }
}
