using System.Globalization;
using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Reading;

/// <summary>
/// What the reader has put on one verse: a highlight, a note, a bookmark, or any of them together.
/// </summary>
/// <param name="Book">The book code, lowercased.</param>
/// <param name="Chapter">The one-based chapter.</param>
/// <param name="Verse">The one-based verse.</param>
/// <param name="Colour">The highlight colour, or null when the verse is not highlighted.</param>
/// <param name="Style">How the highlight is drawn, or null with no highlight.</param>
/// <param name="Note">The note, or null when there is none.</param>
/// <param name="Bookmark">Whether the verse is bookmarked.</param>
/// <param name="Updated">When the mark last changed; the later of two copies wins a merge.</param>
public sealed record VerseMark(
    string Book,
    int Chapter,
    int Verse,
    string? Colour,
    string? Style,
    string? Note,
    bool Bookmark,
    DateTimeOffset Updated)
{
    /// <summary>The verse's place, which sorts by book and then in reading order within it.</summary>
    [JsonIgnore]
    public string Key => MarkBook.KeyOf(Book, Chapter, Verse);

    /// <summary>True when nothing is left on the verse.</summary>
    [JsonIgnore]
    public bool IsEmpty => Colour is null && Note is null && !Bookmark;
}

/// <summary>
/// Every verse mark, one per verse. Each change reports whether it changed anything, so the
/// caller saves only when it did; a mark left with nothing on it is dropped.
/// </summary>
public sealed class MarkBook
{
    private readonly Dictionary<string, VerseMark> _marks = new(StringComparer.Ordinal);

    /// <summary>Every mark, in no particular order.</summary>
    public IReadOnlyCollection<VerseMark> All => _marks.Values;

    /// <summary>The key of a place: <c>jhn.003.016</c>.</summary>
    public static string KeyOf(string book, int chapter, int verse) =>
        string.Create(CultureInfo.InvariantCulture, $"{book.ToLowerInvariant()}.{chapter:D3}.{verse:D3}");

    /// <summary>The marks of one chapter, by verse.</summary>
    public IReadOnlyList<VerseMark> ForChapter(string book, int chapter) =>
        _marks.Values.Where(m => m.Chapter == chapter && string.Equals(m.Book, book, StringComparison.OrdinalIgnoreCase))
            .OrderBy(m => m.Verse).ToList();

    /// <summary>The mark on a verse, or null.</summary>
    public VerseMark? Find(string book, int chapter, int verse) =>
        _marks.GetValueOrDefault(KeyOf(book, chapter, verse));

    /// <summary>Highlights the verses in <paramref name="colour"/> and <paramref name="style"/>.</summary>
    public bool Highlight(string book, int chapter, IEnumerable<int> verses, string colour, string style, DateTimeOffset at)
    {
        ArgumentNullException.ThrowIfNull(verses);
        var changed = false;
        foreach (var verse in verses.Distinct())
            changed |= Put(Get(book, chapter, verse) with { Colour = colour, Style = style }, at);
        return changed;
    }

    /// <summary>Sets the note on a verse; a null or blank note clears it.</summary>
    public bool SetNote(string book, int chapter, int verse, string? note, DateTimeOffset at) =>
        Put(Get(book, chapter, verse) with { Note = string.IsNullOrWhiteSpace(note) ? null : note }, at);

    /// <summary>
    /// Bookmarks the verses, or, when every one of them is bookmarked already, takes the bookmarks
    /// off.
    /// </summary>
    public bool ToggleBookmark(string book, int chapter, IEnumerable<int> verses, DateTimeOffset at)
    {
        ArgumentNullException.ThrowIfNull(verses);
        var marks = verses.Distinct().Select(verse => Get(book, chapter, verse)).ToList();
        var bookmark = !marks.All(m => m.Bookmark);
        var changed = false;
        foreach (var mark in marks)
            changed |= Put(mark with { Bookmark = bookmark }, at);
        return changed;
    }

    /// <summary>Removes everything on a verse.</summary>
    public bool Remove(string book, int chapter, int verse) => _marks.Remove(KeyOf(book, chapter, verse));

    /// <summary>
    /// Takes in marks from elsewhere: a verse without a mark takes the incoming one, and a verse
    /// with one takes it only when it changed later. Returns how many verses changed.
    /// </summary>
    public int Merge(IEnumerable<VerseMark> marks)
    {
        ArgumentNullException.ThrowIfNull(marks);
        var changed = 0;
        // Null, unplaced and empty marks, as a hand-edited backup may hold, are skipped.
        foreach (var mark in marks)
        {
            if (mark is null || string.IsNullOrWhiteSpace(mark.Book) || mark.IsEmpty)
                continue;
            var incoming = mark with { Book = mark.Book.ToLowerInvariant() };
            if (_marks.TryGetValue(incoming.Key, out var held) && held.Updated >= incoming.Updated)
                continue;
            _marks[incoming.Key] = incoming;
            changed++;
        }
        return changed;
    }

    private VerseMark Get(string book, int chapter, int verse) =>
        Find(book, chapter, verse) ?? new VerseMark(book.ToLowerInvariant(), chapter, verse, null, null, null, false, default);

    /// <summary>Stores the mark when it differs from the one held, dropping it when it is empty.</summary>
    private bool Put(VerseMark mark, DateTimeOffset at)
    {
        var held = _marks.GetValueOrDefault(mark.Key);
        // Compared before the time is set, so setting what is already there is no change.
        if (held is null ? mark.IsEmpty : held == mark)
            return false;
        if (mark.IsEmpty)
            _marks.Remove(mark.Key);
        else
            _marks[mark.Key] = mark with { Updated = at };
        return true;
    }
}
