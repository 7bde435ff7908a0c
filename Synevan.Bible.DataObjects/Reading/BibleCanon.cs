namespace Synevan.Bible.DataObjects.Reading;

/// <summary>
/// The 66 books of the Protestant canon in order, by their book codes, with the number of
/// chapters each has. Codes are matched without regard to case, so "GEN" and "gen" are one book.
/// </summary>
public static class BibleCanon
{
    /// <summary>How many books come before the New Testament.</summary>
    internal const int OldTestamentBooks = 39;

    private static readonly (string Code, int Chapters)[] Books =
    [
        ("GEN", 50), ("EXO", 40), ("LEV", 27), ("NUM", 36), ("DEU", 34), ("JOS", 24), ("JDG", 21),
        ("RUT", 4), ("1SA", 31), ("2SA", 24), ("1KI", 22), ("2KI", 25), ("1CH", 29), ("2CH", 36),
        ("EZR", 10), ("NEH", 13), ("EST", 10), ("JOB", 42), ("PSA", 150), ("PRO", 31), ("ECC", 12),
        ("SNG", 8), ("ISA", 66), ("JER", 52), ("LAM", 5), ("EZK", 48), ("DAN", 12), ("HOS", 14),
        ("JOL", 3), ("AMO", 9), ("OBA", 1), ("JON", 4), ("MIC", 7), ("NAM", 3), ("HAB", 3),
        ("ZEP", 3), ("HAG", 2), ("ZEC", 14), ("MAL", 4),
        ("MAT", 28), ("MRK", 16), ("LUK", 24), ("JHN", 21), ("ACT", 28), ("ROM", 16), ("1CO", 16),
        ("2CO", 13), ("GAL", 6), ("EPH", 6), ("PHP", 4), ("COL", 4), ("1TH", 5), ("2TH", 3),
        ("1TI", 6), ("2TI", 4), ("TIT", 3), ("PHM", 1), ("HEB", 13), ("JAS", 5), ("1PE", 5),
        ("2PE", 3), ("1JN", 5), ("2JN", 1), ("3JN", 1), ("JUD", 1), ("REV", 22),
    ];

    private static readonly Dictionary<string, int> Index = Books
        .Select((book, index) => (book.Code, index))
        .ToDictionary(b => b.Code, b => b.index, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Whether the book is in the New Testament; an unknown code counts as Old.
    /// </summary>
    public static bool IsNewTestament(string bookCode) =>
        Index.TryGetValue(bookCode ?? string.Empty, out var index) && index >= OldTestamentBooks;

    /// <summary>
    /// How many chapters the book has; 0 for an unknown code.
    /// </summary>
    public static int ChapterCount(string bookCode) =>
        Index.TryGetValue(bookCode ?? string.Empty, out var index) ? Books[index].Chapters : 0;
}
