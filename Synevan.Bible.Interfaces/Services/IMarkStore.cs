using Synevan.Bible.DataObjects.Reading;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The reader's highlights, notes and bookmarks, with their backup.
/// </summary>
public interface IMarkStore
{
    event EventHandler? Changed;

    IReadOnlyCollection<VerseMark> All { get; }

    Task LoadAsync();

    IReadOnlyList<VerseMark> ForChapter(string book, int chapter);

    VerseMark? Find(string book, int chapter, int verse);

    Task HighlightAsync(string book, int chapter, IEnumerable<int> verses, string colour, string style);

    Task SetNoteAsync(string book, int chapter, int verse, string? note);

    Task BookmarkAsync(string book, int chapter, IEnumerable<int> verses);

    Task RemoveAsync(string book, int chapter, int verse);

    string Export();

    /// <summary>Returns -1 for text that is not a backup, otherwise the number of marks changed.</summary>
    Task<int> ImportAsync(string json);
}
