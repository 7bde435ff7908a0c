namespace Synevan.Bible.DataObjects.Reading;

/// <summary>
/// A passage of one chapter, verses <see cref="FirstVerse"/> through <see cref="LastVerse"/>.
/// </summary>
/// <param name="Book">The book code, lowercased.</param>
/// <param name="Chapter">The one-based chapter.</param>
/// <param name="FirstVerse">The first verse.</param>
/// <param name="LastVerse">The last verse; the same as the first for a single verse.</param>
public sealed record DailyReference(string Book, int Chapter, int FirstVerse, int LastVerse)
{
    /// <summary>Every verse of the passage, in order.</summary>
    public IReadOnlyList<int> Verses => Enumerable.Range(FirstVerse, LastVerse - FirstVerse + 1).ToList();
}

/// <summary>
/// The verse of the day, as it is shown.
/// </summary>
/// <param name="Passage">The passage.</param>
/// <param name="Reference">Its display reference, e.g. "Genesis 1:1-3".</param>
/// <param name="Text">Its words, or null when they could not be read.</param>
/// <param name="Version">The link name of the translation it was read in.</param>
public sealed record DailyVerse(DailyReference Passage, string Reference, string? Text, string Version)
{
    /// <summary>Opens the passage in the reader, in the translation it was read in.</summary>
    public string Href =>
        $"bible?ref={VerseReference.ToLinkCode(Passage.Book, Passage.Chapter, Passage.Verses)}&v={Uri.EscapeDataString(Version)}";
}

/// <summary>
/// Picks the passage of the day from a fixed list of well-known short passages.
/// </summary>
public static class DailyVerses
{
    /// <summary>
    /// Old Testament passages at even places and New Testament ones at odd places, so the next
    /// attempt after a passage a translation lacks is in the other testament.
    /// </summary>
    private static readonly DailyReference[] Passages =
    [
        new("gen", 1, 1, 1), new("jhn", 3, 16, 16),
        new("psa", 23, 1, 3), new("rom", 8, 28, 28),
        new("pro", 3, 5, 6), new("php", 4, 13, 13),
        new("isa", 40, 31, 31), new("mat", 11, 28, 30),
        new("jer", 29, 11, 11), new("1co", 13, 4, 7),
        new("psa", 46, 1, 1), new("jhn", 14, 6, 6),
        new("jos", 1, 9, 9), new("eph", 2, 8, 9),
        new("lam", 3, 22, 23), new("2ti", 1, 7, 7),
        new("mic", 6, 8, 8), new("heb", 11, 1, 1),
        new("psa", 119, 105, 105), new("rom", 12, 2, 2),
        new("isa", 41, 10, 10), new("gal", 5, 22, 23),
        new("deu", 31, 6, 6), new("mat", 5, 14, 16),
        new("num", 6, 24, 26), new("1jn", 4, 19, 19),
        new("psa", 121, 1, 2), new("jhn", 1, 1, 1),
        new("zep", 3, 17, 17), new("php", 4, 6, 7),
        new("psa", 27, 1, 1), new("jas", 1, 5, 5),
        new("isa", 26, 3, 3), new("1pe", 5, 7, 7),
        new("ecc", 3, 1, 1), new("rom", 5, 8, 8),
        new("psa", 37, 4, 4), new("mat", 6, 33, 33),
        new("psa", 34, 8, 8), new("2co", 5, 17, 17),
    ];

    /// <summary>
    /// The passage for <paramref name="day"/>. The same day and attempt always give the same
    /// passage; each later attempt on a day gives another one, until the list runs out.
    /// </summary>
    public static DailyReference ForDay(DateOnly day, int attempt)
    {
        // Each day starts two places on from the day before, so a day's first two attempts are
        // its own and a translation with one testament does not see yesterday's second passage.
        var place = (day.DayNumber * 2L + Math.Max(0, attempt)) % Passages.Length;
        return Passages[place];
    }
}
