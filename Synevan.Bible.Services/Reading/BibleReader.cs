using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Catalogue;

namespace Synevan.Bible.Services.Reading;

/// <summary>
/// <see cref="IBibleReader"/> over either tier.
/// 
/// A book is one file everywhere — one request on the network — so it
/// is one file offline too.  The reader keeps the last few in  memory.
/// </summary>
public sealed class BibleReader : IBibleReader
{
    /// <summary>The last few books are kept in memory.</summary>
    private const int MemoryBooks = 4;

    private ILogger<BibleReader> _logger;

    private IHttpClientFactory _httpClientFactory;

    private IPackService _packs;

    private readonly List<(string Key, BookLoadResult Result)> _recent = [];

    public BibleReader(ILogger<BibleReader> logger,
        IHttpClientFactory httpClientFactory,
        IPackService packs)
    {
        _logger = logger;
        _httpClientFactory = httpClientFactory;
        _packs = packs;
    }

    /// <summary>
    /// Turn a book file into a <see cref="BibleBook"/>; <c>null</c> when
    /// the file has no list of contents.
    /// </summary>
    public static BibleBook? Parse(string json, string code)
    {
        ArgumentNullException.ThrowIfNull(json);
        ArgumentNullException.ThrowIfNull(code);

        // Malformed JSON throws JsonException here; LoadAsync catches it and returns the offline
        // message.
        using var document = JsonDocument.Parse(json);
        var root = document.RootElement;
        if (root.ValueKind != JsonValueKind.Object
            || !root.TryGetProperty("contents", out var contents)
            || contents.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        // The display name falls back to the book code when "name.normal" is missing or null, so
        // the heading always has text.
        var name = root.TryGetProperty("name", out var names)
            && names.TryGetProperty("normal", out var normal)
                ? normal.GetString() ?? code
                : code;

        var passages = new List<string>();
        var verseCounts = new List<int>();
        foreach (var entry in contents.EnumerateArray())
        {
            var text = new StringBuilder();
            var itemCount = 0;
            if (entry.ValueKind == JsonValueKind.Array)
            {
                foreach (var item in entry.EnumerateArray())
                {
                    itemCount++;
                    if (item.ValueKind == JsonValueKind.Array)
                    {
                        foreach (var fragment in item.EnumerateArray())
                        {
                            text.Append(fragment.GetString());
                        }
                    }
                }
            }

            // The converter's markup is a fixed subset; the rest is dropped
            // by the one sanitiser.
            var passage = PassageHtml.Sanitise(text.ToString());

            // An empty passage gets no heading, so a chapter that sanitised to nothing stays
            // empty. The chapter number is the passage's index, so the first entry is chapter 0.
            passages.Add(passage.Length == 0
                ? passage
                : PassageHtml.WithChapterHeading(passage, name, passages.Count));
            // A passage with no item has verse count 0, not -1; otherwise the count is one less
            // than the number of items in the entry.
            verseCounts.Add(Math.Max(0, itemCount - 1));
        }

        return new BibleBook(code, name, passages, verseCounts);
    }

    // ------------------------------------------------------------------ //
    //  The one place a chapter comes from.                               //
    // ------------------------------------------------------------------ //

    public async Task<BookLoadResult> LoadBookAsync(
        CatalogueTranslation translation, string bookCode,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(translation);
        ArgumentNullException.ThrowIfNull(bookCode);

        // The code is lowered before it forms the key, so "GEN" and "gen" share one memory entry
        // and one file.
        var code = bookCode.ToLowerInvariant();
        var key = $"{translation.Key}/{code}";
        // A miss yields the default tuple, whose Result is null, so a null Result means "not
        // held".
        var hit = _recent.Find(r => r.Key == key);
        if (hit.Result is not null) { return hit.Result; }

        var result = await LoadAsync(translation, code, cancellationToken);

        // Only a parsed book is remembered; a failure is retried on the next call.
        if (result.Book is not null)
        {
            _recent.Add((key, result));
            // Oldest first: a hit does not move its entry, so eviction follows load order, not
            // use.
            if (_recent.Count > MemoryBooks) { _recent.RemoveAt(0); }
        }
        return result;
    }

    private async Task<BookLoadResult> LoadAsync(CatalogueTranslation translation,
        string code, CancellationToken cancellationToken)
    {
        try
        {
            // The device first; a downloaded translation is read from there.
            var text = await _packs.GetBookAsync(translation, code);
            if (text is not null)
            {
                var book = Parse(text, code);
                if (book is not null)
                {
                    // A device file that cannot be parsed falls through to the network rather than
                    // failing.
                    return new(book, Cached: true, Message: null);
                }
            }

            // This translation is not fetched from the network here.
            if (translation.Delivery == DeliveryPolicy.OnlineOnly)
            {
                // An OnlineOnly translation that is not on the device ends here without a request.
                return new(null, false, translation.Name.English
                    + " is not available on this device.");
            }

            using var client = _httpClientFactory.CreateClient(CollectionClient.HttpClientName);
            var body = await client.GetStringAsync(translation.BookUrl(code), cancellationToken);
            var parsed = Parse(body, code);
            return parsed is null
                ? new(null, false, "The book could not be read.")
                : new(parsed, false, null);
        }
        catch (Exception exception) when (exception is HttpRequestException
            or JsonException or InvalidOperationException
            // A timeout the caller did not ask for, such as HttpClient's own.
            || exception is TaskCanceledException && !cancellationToken.IsCancellationRequested)
        {
            _logger.LogWarning(exception, "{Translation}/{Book}: could not be loaded", translation.Key, code);
            return new(null, false, "This book is not on your device and could not be loaded. "
                + "Connect to the internet, or download the translation in Settings to read it offline.");
        }
    }
}
