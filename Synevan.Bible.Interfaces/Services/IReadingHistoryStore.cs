/*
 * Declares storage for reading history: read it, add an entry, record a verse for a book and
 * chapter, import many entries at once, and clear it.
 */
using Synevan.Bible.DataObjects.Reading;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The chapters read lately, newest first.
/// </summary>
public interface IReadingHistoryStore
{
    Task<IReadOnlyList<ReadingHistoryEntry>> GetAsync();

    Task AddAsync(ReadingHistoryEntry entry);

    Task SetVerseAsync(string book, int chapter, int verse);

    Task<int> ImportAsync(IEnumerable<ReadingHistoryEntry> entries);

    Task ClearAsync();
}
