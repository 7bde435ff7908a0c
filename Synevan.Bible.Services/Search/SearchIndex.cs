using System.Text.Json;
using Synevan.Bible.DataObjects.Search;
using Synevan.Bible.Services.Study;

namespace Synevan.Bible.Services.Search;

/// <summary>
/// Everything that can be searched in a translation, every verse of it with its words as
/// plain text.
/// </summary>
public sealed class SearchIndex
{
    /// <summary>
    /// Where the index is kept, under the translation's own store.
    /// </summary>
    public const string StorageKey = "search";

    /// <summary>
    /// Format and Version are written into every index and checked on read; bumping Version makes
    /// stored indexes read as missing, so they are rebuilt.
    /// </summary>
    private const string Format = "synevan-bible-search";
    private const int Version = 2;

    /// <summary>
    /// Creates the index.
    /// </summary>
    /// <param name="verses">The verses.</param>
    private SearchIndex(IReadOnlyList<IndexedVerse> verses)
    {
        Verses = verses;
    }

    /// <summary>
    /// Gets the verses, in reading order.
    /// </summary>
    public IReadOnlyList<IndexedVerse> Verses { get; }

    /// <summary>
    /// Builds the JSON for the whole index, one book at a time.
    /// </summary>
    /// <param name="books">The books, each with its JSON.</param>
    /// <param name="cancellationToken">Token used to cancel the work.</param>
    /// <returns>The JSON.</returns>
    public static async Task<string> BuildAsync(
        IEnumerable<(string Code, string Json)> books,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(books);

        using MemoryStream stream = new();
        // The writer is closed at the end of this block so everything is flushed into the stream
        // before it is read out.
        using (Utf8JsonWriter writer = new(stream))
        {
            writer.WriteStartObject();
            writer.WriteString("format", Format);
            writer.WriteNumber("version", Version);
            writer.WriteStartArray("books");

            foreach ((string code, string json) in books)
            {
                writer.WriteStartObject();
                // Codes are stored lower-cased, matching the lower-cased book codes that searches
                // filter on.
                writer.WriteString("book", code.ToLowerInvariant());
                writer.WriteStartArray("verses");

                foreach (KeyValuePair<(int Chapter, int Verse), string> verse in StudyParser.ParseOriginal(json))
                {
                    ((int chapter, int number), string text) = verse;
                    // Each verse is a four-item array (chapter, verse, text, normalised text);
                    // Read takes the items by position, so this order must not change.
                    writer.WriteStartArray();
                    writer.WriteNumberValue(chapter);
                    writer.WriteNumberValue(number);
                    writer.WriteStringValue(text);
                    writer.WriteStringValue(SearchText.Normalise(text));
                    writer.WriteEndArray();
                }

                writer.WriteEndArray();
                writer.WriteEndObject();

                // Reading and parsing a whole book is long enough that the page should be
                // free to move between books.
                await Task.Delay(1, cancellationToken);
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
        }

        // Returns the bytes as a string for the store; the whole index is held twice in memory at
        // this point.
        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>
    /// Reads an index back.
    /// </summary>
    /// <param name="json">The JSON.</param>
    /// <returns>The index, or <c>null</c> when it cannot be read - an index that is not
    /// there is worth rebuilding, so it is reported as missing rather than thrown.</returns>
    public static SearchIndex? Read(string? json)
    {
        // Empty or whitespace input counts as no index, the same as one that cannot be read.
        if (string.IsNullOrWhiteSpace(json))
            return null;

        try
        {
            using JsonDocument document = JsonDocument.Parse(json);
            JsonElement root = document.RootElement;

            // Any other format or version counts as missing, not as an error, so an old index is
            // simply rebuilt.
            if (root.ValueKind != JsonValueKind.Object ||
                !root.TryGetProperty("format", out JsonElement format) ||
                format.GetString() != Format ||
                !root.TryGetProperty("version", out JsonElement version) ||
                version.GetInt32() != Version ||
                !root.TryGetProperty("books", out JsonElement books) ||
                books.ValueKind != JsonValueKind.Array)
            {
                return null;
            }

            List<IndexedVerse> result = [];
            foreach (JsonElement book in books.EnumerateArray())
            {
                // A null book code becomes empty, and its verses then match no book filter.
                string code = book.GetProperty("book").GetString() ?? string.Empty;

                foreach (JsonElement verse in book.GetProperty("verses").EnumerateArray())
                {
                    result.Add(new IndexedVerse(
                        code,
                        verse[0].GetInt32(),
                        verse[1].GetInt32(),
                        verse[2].GetString() ?? string.Empty,
                        verse[3].GetString() ?? string.Empty));
                }
            }

            return new SearchIndex(result);
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException
            or KeyNotFoundException or IndexOutOfRangeException or FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// Builds the search index of a single book.
    /// </summary>
    /// <param name="code">The book's code.</param>
    /// <param name="json">The book's JSON.</param>
    /// <returns>The index.</returns>
    public static SearchIndex OfBook(string code, string json)
    {
        ArgumentNullException.ThrowIfNull(code);

        // Lower-cased to match the codes in a whole-translation index.
        string book = code.ToLowerInvariant();
        return new SearchIndex(StudyParser.ParseOriginal(json)
            .Select(p => new IndexedVerse(book, p.Key.Chapter, p.Key.Verse, p.Value, SearchText.Normalise(p.Value)))
            .ToList());
    }
}

/// <summary>
/// A verse ready for searching.
/// </summary>
/// <param name="Book">The book's code.</param>
/// <param name="Chapter">The chapter.</param>
/// <param name="Verse">The verse.</param>
/// <param name="Text">The verse as it is read.</param>
/// <param name="Normalised">The verse stripped of marks and vowels.</param>
public sealed record IndexedVerse(string Book, int Chapter, int Verse, string Text, string Normalised);
