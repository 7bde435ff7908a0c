/*
 * Integration tests for the catalogue and pack services run through ServiceFixture. The fixture
 * serves the sample content files and records each request, and a test can swap a file's body or
 * set it to null to withhold it. Each test loads the catalogue first and then downloads, lists,
 * checks or deletes the BSB pack. NewScope stands for a later visit over the data already stored.
 * The failure tests check that a failed download or refresh leaves no partial pack and does not
 * damage an installed one.
 */
using System.Text.Json.Nodes;
using IndexedDB.Blazor;
using Microsoft.Extensions.Logging.Abstractions;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.DataObjects.Packs;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Providers;
using Synevan.Bible.Tests.Support;

namespace Synevan.Bible.Tests.Services;

public class CatalogueServiceTests
{
    /// <summary>
    /// Shared helper, also used by ReadingServiceTests through a static import. It loads the
    /// catalogue and picks out the BSB translation by its key.
    /// </summary>
    internal static async Task<(BibleCatalogue Catalogue, CatalogueTranslation Bsb)> LoadAsync(ServiceFixture app)
    {
        var catalogue = await app.Get<ICatalogueService>().LoadAsync();
        return (catalogue, catalogue.Find("official:eng_bsb"));
    }

    [Fact]
    public async Task CatalogueLoadsTheManifestAndSkipsABibleWithNoResolvableLicence()
    {
        await using var app = new ServiceFixture();
        var manifest = JsonNode.Parse(ServiceFixture.Read("manifest.json"))!;
        // Setting the Spanish Bible's first licence key to "unknown" means that licence cannot be
        // resolved. The assertions expect that Bible under Skipped and BSB as the only translation
        // left.
        manifest["bibles"]!["spa_rv1909"]!["copyright"]!["licenses"]![0]!["key"] = "unknown";
        app.Swapped["manifest.json"] = manifest.ToJsonString();

        var (catalogue, _) = await LoadAsync(app);

        var bsb = Assert.Single(catalogue.Translations);
        Assert.Equal(("official:eng_bsb", DeliveryPolicy.Offline), (bsb.Key, bsb.Delivery));
        // A book's URL is built from the base URL, the translation's folder and the book code.
        Assert.Equal(ServiceFixture.BaseUrl + "bibles/eng_bsb/html/gen.json", bsb.BookUrl("gen"));
        Assert.Equal("official:spa_rv1909", Assert.Single(catalogue.Skipped).Key);
    }

    [Fact]
    public async Task APackIsDownloadedListedCheckedForUpdatesAndDeleted()
    {
        await using var app = new ServiceFixture();
        var (catalogue, bsb) = await LoadAsync(app);
        var packs = app.Get<IPackService>();

        var result = await packs.DownloadAsync(bsb, catalogue.BooksOrdered);

        Assert.True(result.Succeeded, result.Error);
        Assert.Equal(28, result.Info!.Books.Count);
        // A fresh scope makes the listing and the update check run on new service instances,
        // reading what the download stored.
        app.NewScope();
        packs = app.Get<IPackService>();
        Assert.Same(bsb, Assert.Single(await packs.ListInstalledAsync(catalogue)).Translation);
        Assert.Equal(PackUpdateStatus.UpToDate, await packs.CheckForUpdateAsync(bsb));

        // Changing one word in the served Jonah file is enough for the check to report an
        // available update.
        app.Swapped["bibles/eng_bsb/html/jon.json"] = ServiceFixture.Read("bibles/eng_bsb/html/jon.json").Replace("Jonah", "Jonas");
        Assert.Equal(PackUpdateStatus.UpdateAvailable, await packs.CheckForUpdateAsync(bsb));

        await packs.DeleteAsync(bsb);
        Assert.Empty(await packs.ListInstalledAsync(catalogue));
        Assert.Null(await packs.GetBookAsync(bsb, "jon"));
    }

    [Fact]
    public async Task ClearingAGroupInTheBrowserStoreKeepsAGroupWhoseNameStartsWithIt()
    {
        // Built directly over a test script runtime rather than the fixture. The second group's
        // name starts with the first group's name, so a prefix match would wrongly clear it.
        var store = new BibleIndexedDbProvider(NullLogger<BibleIndexedDbProvider>.Instance, new IndexedDbFactory(new TestJSRuntime()));
        await store.Save("bible-official_bsb", "book-gen", "Genesis");
        await store.SaveAll("bible-official_bsb-2016", new Dictionary<string, string> { ["book-gen"] = "Genesis (2016)" });

        await store.DeleteAll("bible-official_bsb");

        Assert.Null(await store.Get("bible-official_bsb", "book-gen"));
        Assert.Equal("Genesis (2016)", await store.Get("bible-official_bsb-2016", "book-gen"));
    }

    [Fact]
    public async Task AStorageFailureIsReportedAsAFailedDownload()
    {
        await using var app = new ServiceFixture();
        var (catalogue, bsb) = await LoadAsync(app);
        // A file where the pack's folder should go makes every write of the pack fail.
        File.WriteAllText(Path.Combine(app.StoreFolder, ".bibles", "bible-official_eng_bsb"), "");

        var result = await app.Get<IPackService>().DownloadAsync(bsb, catalogue.BooksOrdered);

        Assert.False(result.Succeeded);
        Assert.NotNull(result.Error);
        Assert.Empty(await app.Get<IPackService>().ListInstalledAsync(catalogue));
    }

    [Fact]
    public async Task ADownloadWithOneWrongBookFileStoresNothing()
    {
        await using var app = new ServiceFixture();
        var (catalogue, bsb) = await LoadAsync(app);
        // A host answering another book's file for Jonah.
        app.Swapped["bibles/eng_bsb/html/jon.json"] = ServiceFixture.Read("bibles/eng_bsb/html/gen.json");

        var result = await app.Get<IPackService>().DownloadAsync(bsb, catalogue.BooksOrdered);

        Assert.False(result.Succeeded);
        Assert.Null(await app.Get<IPackService>().GetBookAsync(bsb, "gen"));
        Assert.Empty(await app.Get<IPackService>().ListInstalledAsync(catalogue));
    }

    [Fact]
    public async Task AFailedRefreshKeepsTheInstalledPackAndAHostThatCannotAnswerIsUnknown()
    {
        await using var app = new ServiceFixture();
        var (catalogue, bsb) = await LoadAsync(app);
        var packs = app.Get<IPackService>();
        var first = await packs.DownloadAsync(bsb, catalogue.BooksOrdered);
        // A null body means the host gives no answer for Jonah. The refresh fails, but the first
        // pack keeps its InstalledAt time and its Jonah book, and the update check cannot decide,
        // so it reports Unknown.
        app.Swapped["bibles/eng_bsb/html/jon.json"] = null;

        var again = await packs.DownloadAsync(bsb, catalogue.BooksOrdered);

        Assert.False(again.Succeeded);
        Assert.Equal(first.Info!.InstalledAt, again.Info?.InstalledAt);
        Assert.NotNull(await packs.GetBookAsync(bsb, "jon"));
        Assert.Single(await packs.ListInstalledAsync(catalogue));
        Assert.Equal(PackUpdateStatus.Unknown, await packs.CheckForUpdateAsync(bsb));
    }

    [Fact]
    public async Task OnTheWebABibleDeliveredOfflineOnlyInTheAppIsReadOnlineAndNotDownloaded()
    {
        await using var app = new ServiceFixture(PlatformType.Web);
        var (catalogue, bsb) = await LoadAsync(app);
        // The request count taken here shows that the refused download below asks the host for
        // nothing.
        var requests = app.Requests.Count;

        var result = await app.Get<IPackService>().DownloadAsync(bsb, catalogue.BooksOrdered);

        Assert.NotEqual(DeliveryPolicy.Offline, bsb.Delivery);
        Assert.False(result.Succeeded);
        Assert.Equal(requests, app.Requests.Count);
    }

    [Fact]
    public async Task TheSavedManifestServesTheNextVisitAndAFailedRefresh()
    {
        await using var app = new ServiceFixture();
        await LoadAsync(app);
        // After the first load the manifest is withheld. The next visit still finds BSB, and the
        // refresh still returns both translations. Only two manifest requests are made across the
        // three loads.
        app.Swapped["manifest.json"] = null;
        app.NewScope();

        var (_, saved) = await LoadAsync(app);
        var refreshed = await app.Get<ICatalogueService>().RefreshAsync();

        Assert.NotNull(saved);
        Assert.Equal(2, refreshed.Translations.Count);
        Assert.Equal(2, app.Requests.Count(r => r == "GET manifest.json"));
    }
}
