/*
 * Integration tests for the reader, search, daily verse, history, position and mark stores over
 * ServiceFixture. They use CatalogueServiceTests.LoadAsync to get the catalogue and BSB. Some
 * results are compared with the sample book files directly, and fixture request counts show
 * whether data came from the device or the network.
 */
using System.Text.Json.Nodes;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.DataObjects.Search;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Tests.Support;
using static Synevan.Bible.Tests.Services.CatalogueServiceTests;

namespace Synevan.Bible.Tests.Services;

public class ReadingServiceTests
{
    /// <summary>
    /// A fixed day keeps the daily passage the same on every run.
    /// </summary>
    private static readonly DateOnly Day = new(2025, 3, 1);

    /// <summary>The verses' text as the sample book file holds it.</summary>
    private static string FileText(string translation, DailyReference p)
    {
        // The book file's "contents" is indexed first by chapter and then by verse. Each verse is
        // an array whose element 1 is its text, and the verses are joined with single spaces.
        var chapter = JsonNode.Parse(ServiceFixture.Read($"bibles/{translation}/html/{p.Book}.json"))!["contents"]![p.Chapter]!;
        return string.Join(' ', p.Verses.Select(v => (string)chapter[v]![1]!));
    }

    [Fact]
    public async Task ABookIsLoadedAndSplitIntoChapterPassages()
    {
        await using var app = new ServiceFixture();
        var (_, bsb) = await LoadAsync(app);

        var result = await app.Get<IBibleReader>().LoadBookAsync(bsb, "JHN");

        var book = result.Book!;
        // The code comes back lower-case even though "JHN" was asked for. Cached is false because
        // the book came from the network.
        Assert.Equal(("jhn", "John", 15, false), (book.Code, book.Name, book.Passages.Count, result.Cached));
        // Passages are indexed by chapter number, so Passages[3] is John 3 and starts with a
        // heading carrying data-c.
        Assert.StartsWith("<h3 data-c=\"3\">John 3</h3>", book.Passages[3]);
        Assert.Contains("For God so loved the world", book.Passages[3]);
        Assert.Equal(17, book.VerseCounts[3]);
    }

    [Fact]
    public async Task TheReaderTakesADownloadedBookFromTheDeviceAndReportsABookItCannotGet()
    {
        await using var app = new ServiceFixture();
        var (catalogue, bsb) = await LoadAsync(app);
        await app.Get<IPackService>().DownloadAsync(bsb, catalogue.BooksOrdered);
        var reader = app.Get<IBibleReader>();
        var requests = app.Requests.Count;

        var cached = await reader.LoadBookAsync(bsb, "gen");
        var missing = await reader.LoadBookAsync(bsb, "rev");
        // From here the fixture does not answer the Revelation file in time.
        app.TimesOut.Add("bibles/eng_bsb/html/rev.json");
        var timedOut = await reader.LoadBookAsync(bsb, "rev");

        Assert.True(cached.Cached);
        // Genesis needs no request, and each of the two Revelation loads makes one, giving two in
        // all.
        Assert.Equal(requests + 2, app.Requests.Count);
        Assert.Null(missing.Book);
        Assert.NotNull(missing.Message);
        // A missing book and a timed-out one both give a null book and the same message.
        Assert.Equal(missing.Message, timedOut.Message);
    }

    [Fact]
    public async Task AWordIsFoundInOneBookNotInstalledAndAcrossAnInstalledPackWithMarks()
    {
        await using var app = new ServiceFixture();
        var (catalogue, bsb) = await LoadAsync(app);
        var search = app.Get<ISearchService>();

        // Before any pack is installed, the search is limited to the given book.
        var inBook = await search.SearchAsync(bsb, "light", "JHN", onlyBook: true, max: 10);
        await app.Get<IPackService>().DownloadAsync(bsb, catalogue.BooksOrdered);
        var all = await search.SearchAsync(bsb, "light", null, onlyBook: false, max: 3);

        Assert.Equal(SearchScope.Book, inBook.Scope);
        Assert.Equal(["1:4", "1:5"], inBook.Hits.Select(h => $"{h.Chapter}:{h.Verse}"));
        var hit = inBook.Hits[1];
        // The single mark covers the capitalised "Light" in the verse, so matching ignores case.
        Assert.Equal("Light", hit.Text.Substring(Assert.Single(hit.Marks).Start, hit.Marks[0].Length));
        // Total counts all 13 hits, while max limits the returned hits to the first three in book
        // order. Genesis 1:3 contains the word twice, so it has two marks.
        Assert.Equal((SearchScope.Bible, 13), (all.Scope, all.Total));
        Assert.Equal(["gen 1:3", "gen 1:4", "gen 1:5"], all.Hits.Select(h => $"{h.Book} {h.Chapter}:{h.Verse}"));
        Assert.Equal(2, all.Hits[0].Marks.Count);
    }

    [Fact]
    public async Task WithNoPackAndNoBookThereIsNothingToSearch()
    {
        await using var app = new ServiceFixture();
        var (_, bsb) = await LoadAsync(app);

        var result = await app.Get<ISearchService>().SearchAsync(bsb, "light", null, onlyBook: false, max: 10);

        // With no pack and no book code there is nothing to search, so Scope is None and Total is
        // 0.
        Assert.Equal((SearchScope.None, 0), (result.Scope, result.Total));
    }

    [Fact]
    public async Task TheDailyVerseGivesTheTextOfTheDaysPassage()
    {
        await using var app = new ServiceFixture();

        var verse = (await app.Get<IDailyVerseService>().GetAsync(Day))!;

        Assert.Equal(DailyVerses.ForDay(Day, 0), verse.Passage);
        Assert.Equal("BSB", verse.Version);
        Assert.Equal(FileText("eng_bsb", verse.Passage), verse.Text);
    }

    [Fact]
    public async Task TheDailyVerseIsReadInTheTranslationOfTheSavedPosition()
    {
        await using var app = new ServiceFixture();
        // A saved position with the Spanish translation makes the daily verse come from that
        // translation's file.
        await app.Get<IReadingPositionStore>().SaveAsync(new ReadingPosition("official:spa_rv1909"));

        var verse = (await app.Get<IDailyVerseService>().GetAsync(Day))!;

        Assert.Equal("RV1909", verse.Version);
        Assert.Equal(FileText("spa_rv1909", verse.Passage), verse.Text);
    }

    [Fact]
    public async Task HistoryAndPositionAreKeptForTheNextVisit()
    {
        await using var app = new ServiceFixture();
        var history = app.Get<IReadingHistoryStore>();
        await history.AddAsync(new ReadingHistoryEntry("official:eng_bsb", "BSB", "jhn", 3, 21, "John 3"));
        // The verse is set on the stored jhn 3 entry, and the new scope reads back that single
        // entry with verse 16.
        await history.SetVerseAsync("jhn", 3, 16);
        await app.Get<IReadingPositionStore>().SaveAsync(new ReadingPosition("official:spa_rv1909"));

        app.NewScope();

        Assert.Equal(16, Assert.Single(await app.Get<IReadingHistoryStore>().GetAsync()).Verse);
        Assert.Equal("official:spa_rv1909", (await app.Get<IReadingPositionStore>().GetAsync())?.Translation);
    }

    [Fact]
    public async Task MarksAreKeptExportedAndImportedBack()
    {
        await using var app = new ServiceFixture();
        var marks = app.Get<IMarkStore>();
        // Each store is loaded before it is used.
        await marks.LoadAsync();
        await marks.HighlightAsync("jhn", 3, [16, 17], "yellow", "marker");
        await marks.SetNoteAsync("jhn", 3, 16, "God's love");
        await marks.BookmarkAsync("rom", 8, [28]);
        var backup = marks.Export();

        app.NewScope();
        var kept = app.Get<IMarkStore>();
        await kept.LoadAsync();
        // A second fixture is a separate app with no marks, so the import adds all three: jhn
        // 3:16, jhn 3:17 and rom 8:28.
        await using var other = new ServiceFixture();
        var imported = other.Get<IMarkStore>();
        await imported.LoadAsync();

        Assert.Equal("God's love", kept.Find("jhn", 3, 16)?.Note);
        Assert.True(kept.Find("rom", 8, 28)?.Bookmark);
        Assert.Equal(3, await imported.ImportAsync(backup));
        Assert.Equal(kept.All.OrderBy(m => m.Key), imported.All.OrderBy(m => m.Key));
        // A backup whose marks list is empty is answered with -1.
        Assert.Equal(-1, await imported.ImportAsync("{\"marks\": []}"));
    }
}
