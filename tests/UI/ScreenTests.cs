/*
 * Drives the whole app through its router in a bUnit renderer, checking each screen end to end.
 * Each test seeds data through `_app`'s services, opens an address with `Open`, then clicks, types
 * or navigates and asserts on the rendered markup. `_app` and `_context` are inherited from
 * `ScreenContext`: `_app` reaches the joined services, and `_context` renders `Main` and owns the
 * `NavigationManager` and services the page itself uses. `Navigate` must come before `Render` in
 * `Open` so that the router first draws the requested address.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Synevan.Bible.App.UI;
using Synevan.Bible.App.UI.Components.Controls;
using Synevan.Bible.App.UI.Components.Settings;
using Synevan.Bible.App.UI.Pages.Spike;
using Synevan.Bible.DataObjects.Models.Notifications;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Tests.Support;

namespace Synevan.Bible.Tests.UI;

/// <summary>
/// The screens as the program shows them: <see cref="Main"/> (the router, with MainLayout) at an address,
/// over the services as the program joins them (<see cref="ServiceFixture"/>).
/// </summary>
public sealed class ScreenTests : ScreenContext
{
    [Fact]
    public async Task HomeShowsTodaysVerseRecentReadingAndStories()
    {
        // Two readings are stored before the page renders, so the home screen has history to show.
        var history = _app.Get<IReadingHistoryStore>();
        await history.AddAsync(new("official:eng_bsb", "BSB", "gen", 1, 50, "Genesis 1"));
        await history.AddAsync(new("official:eng_bsb", "BSB", "jhn", 3, 21, "John 3", 16));
        // The expected verse is fetched for today's date, the same day the home page is showing
        // when it renders.
        var today = await _app.Get<IDailyVerseService>().GetAsync(DateOnly.FromDateTime(DateTime.Now));

        var home = Open("/");

        // This waits because the verse arrives asynchronously after the first render.
        home.WaitForAssertion(() => Assert.Equal(today!.Text, home.Find(".home-today-text").TextContent));
        Assert.Equal("John 3", home.Find(".home-resume-title").TextContent);
        // John 3 is taken by the resume card, so the Recent list holds only the other entry,
        // Genesis 1.
        Assert.Equal(["Genesis 1"], home.FindAll("[aria-label='Recent'] .home-card-title").Select(t => t.TextContent));
        home.WaitForAssertion(() => Assert.Contains("In the beginning",
            home.FindAll("[aria-label='Stories'] .home-card-title").Select(t => t.TextContent)));
    }

    [Fact]
    public async Task RecentViewAllListsEveryPlaceReadAndSaysWhenThereIsNone()
    {
        var history = _app.Get<IReadingHistoryStore>();
        await history.AddAsync(new("official:eng_bsb", "BSB", "gen", 1, 50, "Genesis 1"));
        await history.AddAsync(new("official:eng_bsb", "BSB", "rom", 8, 16, "Romans 8"));
        await history.AddAsync(new("official:eng_bsb", "BSB", "psa", 23, 150, "Psalm 23", 4));
        var page = Open("/");
        // The "view all" link is followed by its own href, so the test also checks where that link
        // points.
        Navigate(page.WaitForElement("[aria-label='Recent'] a.home-section-all").GetAttribute("href")!);

        // The list comes newest first, which is the reverse of the order in which the three
        // readings were added.
        page.WaitForAssertion(() => Assert.Equal(["Psalm 23", "Romans 8", "Genesis 1"], page.FindAll(".home-list .home-card-title").Select(t => t.TextContent)));
        // The subtitle is built from the version name and the chapter arguments 23 and 150 passed
        // to AddAsync.
        Assert.Equal("BSB · chapter 23 of 150", page.Find(".home-list .home-card-subtitle").TextContent);
        // The book code is upper-cased and the optional verse 4 is appended, giving PSA.23.4.
        Assert.Equal("bible?ref=PSA.23.4&v=BSB", page.Find(".home-list a.home-card").GetAttribute("href"));

        Navigate("settings/data");
        // The click sits inside WaitForAssertion because Single throws until the button has
        // rendered, and each retry tries again.
        page.WaitForAssertion(() => page.FindAll("button").Single(b => b.TextContent == "Clear history").Click());
        Navigate("history");
        page.WaitForAssertion(() => Assert.Contains("Nothing read yet", page.Markup));
        Assert.Empty(page.FindAll(".home-card"));
    }

    [Fact]
    public void StoriesViewAllListsEveryStory()
    {
        var page = Open("/");
        Navigate(page.WaitForElement("[aria-label='Stories'] a.home-section-all").GetAttribute("href")!);

        // The expected stories are read straight from the fixture's stories.json, in file order,
        // as title and href pairs.
        var stories = System.Text.Json.JsonDocument.Parse(ServiceFixture.Read("stories.json")).RootElement.GetProperty("stories")
            .EnumerateArray().Select(s => (s.GetProperty("title").GetString(), s.GetProperty("href").GetString())).ToList();
        page.WaitForAssertion(() => Assert.Equal(stories, page.FindAll(".home-list a.home-card")
            .Select(a => ((string?)a.QuerySelector(".home-card-title")!.TextContent, a.GetAttribute("href")))));
        // This guards against a trivially short list, such as one that only matches the handful
        // shown on the home page.
        Assert.True(stories.Count > 4);
        Assert.All(page.FindAll(".home-list .home-card-image img"), img => Assert.StartsWith(ServiceFixture.BaseUrl + "img/", img.GetAttribute("src")));
    }

    [Fact]
    public void SettingsListsTheGroupsAndOpensEachSection()
    {
        var settings = Open("settings");
        // The order of the groups matters: Reading comes before App.
        Assert.Equal(["Reading", "App"], settings.FindAll("section.settings-group").Select(g => g.GetAttribute("aria-label")));

        (string Key, Type Panel)[] sections =
        [
            ("versions", typeof(BiblePacks)), ("reading", typeof(ReadingSettings)), ("appearance", typeof(AppearanceSettings)),
            ("data", typeof(StorageSettings)), ("about", typeof(AboutSettings)),
        ];
        // The rows must link to exactly these sections, in this order.
        Assert.Equal(sections.Select(s => "settings/" + s.Key), settings.FindAll("a.settings-row").Select(a => a.GetAttribute("href")));
        foreach (var (key, panel) in sections)
        {
            Navigate("settings/" + key);
            // Each address must render exactly one instance of the panel type paired with it.
            settings.WaitForAssertion(() => Assert.Single(settings.FindComponents<IComponent>(), c => c.Instance.GetType() == panel));
        }
    }

    [Fact]
    public async Task AppearanceChangesTheUiFontAndAnAccentAndKeepsThem()
    {
        var page = Open("settings/appearance");

        // Mouse-down opens the select's list; its items then appear inside an open popover.
        page.WaitForElement(".mud-select .mud-input-control").MouseDown();
        page.WaitForAssertion(() => page.FindAll(".mud-popover-open .mud-list-item").Single(i => i.TextContent == "Roboto").Click());
        page.Find("[aria-label='Accent'] button[aria-label='Teal']").Click();
        page.WaitForAssertion(() => Assert.Equal("true", page.Find("[aria-label='Accent'] button[aria-label='Teal']").GetAttribute("aria-pressed")));

        // A fresh scope and reapplied preferences check that the choices were stored, not just
        // held in the page's live state.
        _app.NewScope();
        var layout = _app.Get<ILayoutService>();
        // The argument passed to ApplyUserPreferences is false.
        await layout.ApplyUserPreferences(false);
        Assert.Equal(("roboto", "#00897B"), (layout.Settings.UiFont, layout.Settings.AccentColour));
    }

    [Fact]
    public async Task StorageExportsMarksImportsThemBackAndRefusesAnotherFile()
    {
        // One highlight is seeded so the counts read 1, then 0, then 1 again.
        await _app.Get<IMarkStore>().HighlightAsync("jhn", 3, [16], "yellow", "fill");
        var page = Open("settings/data");
        page.WaitForAssertion(() => Assert.Contains("1 mark on this device", page.Markup));

        var href = page.Find("a[download]").GetAttribute("href")!;
        // The backup text is everything after the first comma of the download link,
        // percent-decoded.
        var backup = Uri.UnescapeDataString(href[(href.IndexOf(',') + 1)..]);
        // The mark is removed through the renderer's dispatcher on the store the rendered page
        // uses, so the page updates its count.
        await page.InvokeAsync(() => _context.Services.GetRequiredService<IMarkStore>().RemoveAsync("jhn", 3, 16));
        page.WaitForAssertion(() => Assert.Contains("0 marks on this device", page.Markup));

        // The exported text is uploaded back; the import must restore the removed mark with its
        // colour.
        Upload(page, InputFileContent.CreateFromText(backup, "marks.json"));
        page.WaitForAssertion(() => Assert.Equal("Imported 1 mark.", page.Find(".set-card [role='status']").TextContent));
        Assert.Contains("1 mark on this device", page.Markup);
        Assert.Equal("yellow", _context.Services.GetRequiredService<IMarkStore>().Find("jhn", 3, 16)?.Colour);

        // A file that is not a backup is refused, and its name is quoted in the status message.
        Upload(page, InputFileContent.CreateFromText("Dear diary", "notes.txt"));
        page.WaitForAssertion(() => Assert.Equal("\"notes.txt\" is not a backup of notes and highlights.", page.Find(".set-card [role='status']").TextContent));
    }

    [Fact]
    public async Task BiblePacksListsVersionsAndDownloadsOne()
    {
        var page = Open("settings/versions");
        page.WaitForAssertion(() => page.FindAll("button.pack-language").Single(b => b.TextContent.StartsWith("English")).Click());
        Assert.Contains("Berean Standard Bible", page.WaitForElement("[aria-label='All versions'] .pack-row").TextContent);

        page.FindAll("[aria-label='All versions'] button").Single(b => b.TextContent == "Download").Click();

        page.WaitForAssertion(() => Assert.Contains("Berean Standard Bible",
            page.Find("[aria-label='On this device'] .pack-row").TextContent), TimeSpan.FromSeconds(30));
        var bsb = (await _app.Get<ICatalogueService>().LoadAsync()).Find("official:eng_bsb")!;
        // The downloaded pack's info is read back through the services to confirm the books were
        // stored.
        Assert.Equal(28, (await _app.Get<IPackService>().GetInfoAsync(bsb))?.Books.Count);
    }

    [Fact]
    public async Task SearchShowsHitsForAWordAndSaysWhenThereAreNone()
    {
        var catalogue = await _app.Get<ICatalogueService>().LoadAsync();
        // The pack is downloaded before the page opens, so the search has verses to look through.
        await _app.Get<IPackService>().DownloadAsync(catalogue.Find("official:eng_bsb")!, catalogue.BooksOrdered);
        var page = Open("search");

        var box = page.WaitForElement("input[aria-label='Words to find']");
        box.Input("loved");
        // The hit is matched by its leading reference, because the rest of the text holds the
        // verse.
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".search-hit"), h => h.TextContent.StartsWith("John 3:16")));

        // The box is found again rather than reused, since the render after the first search may
        // have replaced the element.
        page.Find("input[aria-label='Words to find']").Input("zzyzx");
        page.WaitForAssertion(() => Assert.Contains("No verses have \"zzyzx\".", page.Markup));
        Assert.Empty(page.FindAll(".search-hit"));
    }

    [Fact]
    public async Task TheSpikesActionBarOpensTheNoteAndSavesIt()
    {
        var page = Open("spike");
        var spike = page.FindComponent<SpikePage>();

        // What controls.js reports when verse 3 is tapped.
        await spike.InvokeAsync(() => spike.Instance.OnVerseTapped("3", new AnchorRect(200, 30, 400, 24)));
        // The bar sits below the anchor, at 200 + 24 = 224px from the top, and at the same 30px
        // from the left.
        Assert.Equal("top:224px;left:30px", page.Find(".spike-bar").GetAttribute("style"));
        page.FindAll(".spike-bar button").Single(b => b.TextContent == "Note").Click();
        page.WaitForElement(".mud-dialog textarea").Change("test");
        page.FindAll(".mud-dialog button").Single(b => b.TextContent == "Save").Click();

        // The save is confirmed in the markup, and the dialog must be closed.
        page.WaitForAssertion(() => Assert.Contains("Saved note on verse 3: test", page.Markup));
        Assert.Empty(page.FindAll(".mud-dialog"));
        page.Find(".spike-bar button[aria-label='Close the action bar']").Click();
        Assert.Empty(page.FindAll(".spike-bar"));
    }

    [Fact]
    public void ANoticeAppearsAsASnackbar()
    {
        var page = Open("/");

        // The notice is added through the page's own notification service, so the open layout
        // shows it.
        _context.Services.GetRequiredService<INotificationService>().Add(Notification.Warning("The study notes could not be kept."));

        page.WaitForAssertion(() => Assert.Contains("The study notes could not be kept.", page.Find(".mud-snackbar").TextContent));
    }

    [Fact]
    public void AnUnknownAddressShowsTheNotFoundPage()
    {
        var page = Open("no/such/place");

        // The layout still renders around the not-found message, so the top bar is present too.
        Assert.Contains("Sorry, there's nothing at this address.", page.Find("[role='alert']").TextContent);
        Assert.NotNull(page.Find("header .top-bar"));
    }

    /// <summary>
    /// Sets the address first, then renders the router, which draws whatever page matches that
    /// address.
    /// </summary>
    private IRenderedComponent<Main> Open(string address)
    {
        Navigate(address);
        return _context.Render<Main>();
    }

    /// <summary>
    /// Called after rendering, this moves the already rendered router to another page.
    /// </summary>
    private void Navigate(string address) => _context.Services.GetRequiredService<NavigationManager>().NavigateTo(address);

    /// <summary>Chooses a file in the page's file input, as MudFileUpload's picker does.</summary>
    private static void Upload(IRenderedComponent<Main> page, InputFileContent file)
        => page.FindComponent<InputFile>().UploadFiles(file);
}
