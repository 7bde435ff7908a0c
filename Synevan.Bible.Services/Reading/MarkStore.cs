/*
 * Keeps every verse mark in one in-memory MarkBook and mirrors it to a single localStorage entry.
 * LoadAsync fills the book once per instance. Each write method asks the book to make its change,
 * and only when the book reports one does it raise Changed and rewrite the whole list under the
 * key. Export wraps the marks in a tagged, versioned JSON document, and ImportAsync accepts only
 * that tag before merging the marks in and saving through the same path. Reads go straight to the
 * book, so they show whatever has been loaded or written so far.
 */
using System.Text;
using System.Text.Json;
using Blazored.LocalStorage;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.Services.Reading;

/// <summary>
/// <see cref="IMarkStore"/> over one localStorage key — one portable
/// item, so clearing it, exporting it and migrating it are each one
/// operation.
/// </summary>
public sealed class MarkStore : IMarkStore
{
    /// <summary>
    /// The whole set lives under this one key, and every save rewrites it in full rather than one
    /// mark at a time.
    /// </summary>
    private const string Key = "Reader_Marks";

    /// <summary>
    /// Export writes this tag, and ImportAsync turns away any document whose format value differs
    /// by returning -1.
    /// </summary>
    private const string BackupFormat = "synevan-bible-marks";

    /// <summary>Indented, so the backup can be read by people.</summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private ILocalStorageService _localStorage;

    /// <summary>
    /// Every read and write goes through this set; localStorage only holds a copy of it.
    /// </summary>
    private readonly MarkBook _book = new();

    private bool _loaded;

    public MarkStore(ILocalStorageService localStorage)
    {
        _localStorage = localStorage;
    }

    // ------------------------------------------------------------------ //
    //  The state.                                                        //
    // ------------------------------------------------------------------ //

    public event EventHandler? Changed;

    public IReadOnlyCollection<VerseMark> All => _book.All;

    public async Task LoadAsync()
    {
        if (_loaded)
        {
            return;
        }
        // Set before the await, so a second call, whether made during loading or after a failed
        // load, returns at once without reading storage again.
        _loaded = true;

        try
        {
            var saved = await _localStorage.GetItemAsync<List<VerseMark>>(Key);
            if (saved is not null)
            {
                // The count Merge returns is not used here; listeners are told below whether or
                // not anything came back.
                _book.Merge(saved);
            }
        }
        catch (Exception exception) when (exception is InvalidOperationException or JsonException)
        {
            // A damaged set starts fresh.
        }

        // Raised even when nothing was stored or the stored set was damaged, so listeners redraw
        // once after the first load.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    // ------------------------------------------------------------------ //
    //  Reading.                                                          //
    // ------------------------------------------------------------------ //

    public IReadOnlyList<VerseMark> ForChapter(string book, int chapter)
        => _book.ForChapter(book, chapter);

    public VerseMark? Find(string book, int chapter, int verse)
        => _book.Find(book, chapter, verse);

    // ------------------------------------------------------------------ //
    //  Writing.                                                          //
    // ------------------------------------------------------------------ //

    public Task HighlightAsync(string book, int chapter, IEnumerable<int> verses,
        string colour, string style)
        => SaveIfAsync(_book.Highlight(book, chapter, verses, colour, style, DateTimeOffset.UtcNow));

    public Task SetNoteAsync(string book, int chapter, int verse, string? note)
        => SaveIfAsync(_book.SetNote(book, chapter, verse, note, DateTimeOffset.UtcNow));

    public Task BookmarkAsync(string book, int chapter, IEnumerable<int> verses)
        => SaveIfAsync(_book.ToggleBookmark(book, chapter, verses, DateTimeOffset.UtcNow));

    public Task RemoveAsync(string book, int chapter, int verse)
        => SaveIfAsync(_book.Remove(book, chapter, verse));

    // ------------------------------------------------------------------ //
    //  The backup.                                                       //
    // ------------------------------------------------------------------ //

    public string Export()
        => JsonSerializer.Serialize(new
        {
            format = BackupFormat,
            version = 1,
            exported = DateTimeOffset.UtcNow,
            marks = _book.All.OrderBy(m => m.Key).ToList()
        }, Json);

    public async Task<int> ImportAsync(string json)
    {
        ArgumentNullException.ThrowIfNull(json);

        List<VerseMark> marks;
        try
        {
            using var document = JsonDocument.Parse(json);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("format", out var format)
                || format.ValueKind != JsonValueKind.String
                || format.GetString() != BackupFormat
                || !root.TryGetProperty("marks", out var list)
                || list.ValueKind != JsonValueKind.Array)
            {
                // Returning -1 keeps a file that is not a mark backup apart from a valid backup
                // that changed nothing, which returns 0.
                return -1;
            }

            marks = JsonSerializer.Deserialize<List<VerseMark>>(list, Json) ?? [];
        }
        catch (JsonException)
        {
            return -1;
        }

        // Nothing is written when Merge reports no changes.
        var changed = _book.Merge(marks);
        await SaveIfAsync(changed > 0);
        return changed;
    }

    private async Task SaveIfAsync(bool changed)
    {
        if (!changed)
        {
            return;
        }

        // Listeners are told before the write, so the screen updates even if localStorage refuses
        // the save below.
        Changed?.Invoke(this, EventArgs.Empty);
        try
        {
            await _localStorage.SetItemAsync(Key, _book.All.ToList());
        }
        catch (InvalidOperationException)
        {
            // localStorage can be refused; the marks this tab already has
            // are on screen and the next save tries again.
        }
    }
}
