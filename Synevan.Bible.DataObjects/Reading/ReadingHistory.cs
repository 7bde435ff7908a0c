using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Reading;

/// <summary>
/// One chapter in the reading history.
/// </summary>
/// <param name="Translation">The catalogue key of the translation read.</param>
/// <param name="Version">The translation's link name, shown beside the place.</param>
/// <param name="Book">The book code.</param>
/// <param name="Chapter">The one-based chapter.</param>
/// <param name="ChapterCount">How many chapters the book has.</param>
/// <param name="Title">The place as it is shown, e.g. "John 3".</param>
/// <param name="Verse">The verse reached, or null for the start of the chapter.</param>
public sealed record ReadingHistoryEntry(
    string Translation,
    string Version,
    string Book,
    int Chapter,
    int ChapterCount,
    string Title,
    int? Verse = null)
{
    /// <summary>Opens the place again, at the verse reached, in the translation it was read in.</summary>
    [JsonIgnore]
    public string Href =>
        $"bible?ref={VerseReference.ToLinkCode(Book, Chapter, Verse is { } v ? [v] : [])}&v={Uri.EscapeDataString(Version)}";

    /// <summary>How far through the book the chapter is, as a percentage.</summary>
    [JsonIgnore]
    public int Progress => ChapterCount > 0 ? Math.Clamp(Chapter * 100 / ChapterCount, 0, 100) : 0;
}

/// <summary>
/// The rules of the reading history: newest first, one entry per chapter and translation.
/// </summary>
public static class ReadingHistory
{
    /// <summary>The most entries the history keeps; the oldest go first.</summary>
    public const int MaxEntries = 100;

    /// <summary>
    /// The history with <paramref name="entry"/> on top. An older entry for the same chapter is
    /// dropped, so reading a chapter again moves it up with the verse now reached.
    /// </summary>
    public static IReadOnlyList<ReadingHistoryEntry> Add(IReadOnlyList<ReadingHistoryEntry> history, ReadingHistoryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(history);
        ArgumentNullException.ThrowIfNull(entry);
        return [entry, .. history.Where(e => !SamePlace(e, entry)).Take(MaxEntries - 1)];
    }

    /// <summary>
    /// The history followed by the entries it does not already have a chapter for, in their own
    /// order. Where both have a chapter, the history's entry is kept.
    /// </summary>
    public static IReadOnlyList<ReadingHistoryEntry> Merge(IReadOnlyList<ReadingHistoryEntry> history, IEnumerable<ReadingHistoryEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(history);
        ArgumentNullException.ThrowIfNull(entries);
        var merged = history.ToList();
        // Null entries, as hand-edited JSON may hold, are skipped.
        foreach (var entry in entries)
        {
            if (entry is not null && !merged.Any(e => SamePlace(e, entry)))
                merged.Add(entry);
        }
        return merged.Take(MaxEntries).ToList();
    }

    /// <summary>Translation keys and book codes are compared without regard to case.</summary>
    private static bool SamePlace(ReadingHistoryEntry a, ReadingHistoryEntry b) =>
        a.Chapter == b.Chapter
        && string.Equals(a.Book, b.Book, StringComparison.OrdinalIgnoreCase)
        && string.Equals(a.Translation, b.Translation, StringComparison.OrdinalIgnoreCase);
}
