using System.Net.Http;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Synevan.Bible.DataObjects;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Catalogue;
using Synevan.Bible.Services.Study;

namespace Synevan.Bible.Services.Reading;

/// <summary>
/// <see cref="IDailyVerseService"/> — the  verse of the day — over
/// <see cref="DailyVerses"/> and the translation the reader has  open,
/// which is read the same way the reader reads it: downloaded or hosted.
/// </summary>
public sealed class DailyVerseService : IDailyVerseService
{
    private const string DefaultTranslation = "official:eng_bsb";

    /// <summary>Tries at finding a passage, each a different passage of the day.</summary>
    private const int Tries = 10;

    private ICatalogueService _catalogue;

    private IReadingPositionStore _positions;

    private IPackService _packs;

    private IHttpClientFactory _httpClientFactory;

    private ILogger<DailyVerseService> _logger;

    private (DateOnly Day, string Translation, DailyVerse Result)? _held;

    public DailyVerseService(ICatalogueService catalogue,
        IReadingPositionStore positions,
        IPackService packs,
        IHttpClientFactory httpClientFactory,
        ILogger<DailyVerseService> logger)
    {
        _catalogue = catalogue;
        _positions = positions;
        _packs = packs;
        _httpClientFactory = httpClientFactory;
        _logger = logger;
    }

    /// <summary>
    /// The verses of <paramref name="passage"/>, in reading order, as one
    /// run of text; <c>null</c> when none of them are in the book. Shared
    /// between the daily verse and a play, which both pick a passage and
    /// then need its words.
    /// </summary>
    public static string? TextOf(string json, DailyReference passage)
    {
        ArgumentNullException.ThrowIfNull(passage);

        var verses = StudyParser.ParseOriginal(json);
        var text = passage.Verses
            .Select(v => verses.GetValueOrDefault((passage.Chapter, v)))
            .Where(t => !string.IsNullOrWhiteSpace(t))
            .ToList();
        // Verses missing or blank in the book are skipped; the rest are joined with single spaces.
        return text.Count == 0 ? null : string.Join(' ', text);
    }

    public async Task<DailyVerse?> GetAsync(DateOnly day,
        CancellationToken cancellationToken = default)
    {
        var bible = await _catalogue.LoadAsync(cancellationToken);
        var position = await _positions.GetAsync();
        // A saved position whose translation is no longer in the catalogue falls back like having
        // no position.
        var translation = position is null ? null : bible.Find(position.Translation);
        translation ??= bible.Find(DefaultTranslation)
            ?? bible.Translations.FirstOrDefault(t => !t.RequiresConnection)
            ?? bible.Translations.FirstOrDefault();
        if (translation is null) { return null; }

        // The same day and translation give the same verse; it is held
        // once its text could be read.
        if (_held is { } held && held.Day == day && held.Translation == translation.Key
            && held.Result.Text is not null)
        {
            return held.Result;
        }

        var books = translation.BookCodes(bible.BooksOrdered);

        // Tries successive passages of the day until one is in a book this translation has. If
        // none of the ten fits, the first is used, and its text may read as null.
        var passage = Enumerable.Range(0, Tries)
                .Select(i => DailyVerses.ForDay(day, i))
                .FirstOrDefault(p => books.Contains(p.Book))
            ?? DailyVerses.ForDay(day, 0);

        var name = bible.BookNamesEnglish.GetValueOrDefault(passage.Book, passage.Book.ToUpperInvariant());
        var reference = VerseReference.Format(name, passage.Chapter, passage.Verses);
        var result = new DailyVerse(passage, reference, await ReadTextAsync(translation, passage, cancellationToken),
            BibleCatalogue.LinkName(translation));
        // Held even with null text, but the check above skips it until text is read.
        _held = (day, translation.Key, result);
        return result;
    }

    private async Task<string?> ReadTextAsync(CatalogueTranslation translation,
        DailyReference passage, CancellationToken cancellationToken)
    {
        try
        {
            var text = await _packs.GetBookAsync(translation, passage.Book);
            // An OnlineOnly translation absent from the device gives null text, not a request.
            if (text is null && translation.Delivery != DeliveryPolicy.OnlineOnly)
            {
                // A translation not on the device is read from its
                // catalogue URL rather than not having a passage.
                using var client = _httpClientFactory.CreateClient(CollectionClient.HttpClientName);
                text = await client.GetStringAsync(translation.BookUrl(passage.Book), cancellationToken);
            }
            return text is null ? null : TextOf(text, passage);
        }
        catch (Exception exception) when (exception is HttpRequestException
            or JsonException or InvalidOperationException or TaskCanceledException
            && !cancellationToken.IsCancellationRequested)
        {
            // The caller shows the fallback.
            _logger.LogInformation(
                "{Translation}: the daily verse could not be read: {Message}",
                translation.Key, exception.Message);
            return null;
        }
    }
}
