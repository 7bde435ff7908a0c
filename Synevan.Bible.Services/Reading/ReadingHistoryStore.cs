using Blazored.LocalStorage;
using System.Text.Json;

using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.Services.Reading;

/// <summary>
/// Browser-backed <see cref="IReadingHistoryStore"/>; holds the history as
/// one JSON array under a single LocalStorage key (a reading history is a
/// small list that is always read and written whole).
/// </summary>
public sealed class ReadingHistoryStore : IReadingHistoryStore
{
    private readonly ILocalStorageService _localStorage;
    private const string Key = "Reader_History";

    /// <summary>
    /// Cached after the first successful or failed load; every later read and write goes through
    /// this list, so storage is read at most once per instance.
    /// </summary>
    private IReadOnlyList<ReadingHistoryEntry>? _history;

    public ReadingHistoryStore(ILocalStorageService localStorage) =>
        _localStorage = localStorage;

    /// <inheritdoc />
    public async Task<IReadOnlyList<ReadingHistoryEntry>> GetAsync()
    {
        if (_history != null)
        {
            return _history;
        }

        try
        {
            var stored = await _localStorage.GetItemAsync<List<ReadingHistoryEntry>>(Key);
            // Null elements from hand-edited or partial JSON are dropped so callers can index
            // entries without null checks.
            _history = stored?.Where(e => e != null).ToList() ?? [];
        }
        catch (Exception exc) when (exc is InvalidOperationException or JsonException)
        {
            // Unreadable or unavailable storage is treated as an empty history rather than failing
            // the reader.
            _history = [];
        }

        return _history;
    }

    /// <inheritdoc />
    public async Task AddAsync(ReadingHistoryEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        var current = await GetAsync();

        // A chapter already at the top is resumed, not duplicated.
        if (current.Count > 0
            && current[0].Translation == entry.Translation
            && current[0].Book == entry.Book
            && current[0].Chapter == entry.Chapter)
        {
            return;
        }

        await SaveAsync(ReadingHistory.Add(current, entry));
    }

    /// <inheritdoc />
    public async Task SetVerseAsync(string book, int chapter, int verse)
    {
        var current = await GetAsync();
        // Only the top entry is updated, and only when it is the same book and chapter; a verse
        // for any other chapter is ignored.
        if (current.Count == 0 || current[0] is not { } top
            || top.Book != book || top.Chapter != chapter)
        {
            return;
        }

        // Verse 1 or lower is stored as null, meaning the start of the chapter, so opening a
        // chapter at its top does not record a verse.
        int? newVerse = verse <= 1 ? null : verse;
        if (top.Verse == newVerse)
        {
            return;
        }

        var updated = new List<ReadingHistoryEntry> { top with { Verse = newVerse } };
        updated.AddRange(current.Skip(1));
        await SaveAsync(updated);
    }

    /// <inheritdoc />
    public async Task<int> ImportAsync(IEnumerable<ReadingHistoryEntry> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);

        var history = await GetAsync();
        var merged = ReadingHistory.Merge(history, entries);

        // Counts merged entries not present before; when nothing is new the stored copy is left
        // untouched and 0 is returned.
        var changed = merged.Count(e => !history.Contains(e));
        if (changed > 0)
        {
            await SaveAsync(merged);
        }

        return changed;
    }

    /// <inheritdoc />
    public Task ClearAsync() => SaveAsync([]);

    private async Task SaveAsync(IReadOnlyList<ReadingHistoryEntry> history)
    {
        // The cache is updated before the write, so a failed write still changes what this
        // instance returns.
        _history = history;
        try
        {
            await _localStorage.SetItemAsync(Key, history.ToList());
        }
        catch (InvalidOperationException)
        {
            // Safari private mode and other no-storage contexts: the
            // in-memory history still serves the rest of this session.
        }
    }
}
