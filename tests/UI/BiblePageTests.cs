/*
 * bUnit tests that render the Bible reader with the services as the program registers them, over
 * ServiceFixture, using _context and _app from ScreenContext. Open renders BiblePage under the
 * providers it needs, and Settle waits for opening to finish before a click. Follow does the
 * router's part after a navigation, and Tap does the script's part when a verse is tapped. The
 * tests check the shown text, the navigation addresses and what lands in the stores and local
 * storage.
 */
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Synevan.Bible.App.UI;
using Synevan.Bible.App.UI.Components.Controls;
using Synevan.Bible.App.UI.Components.Study;
using Synevan.Bible.App.UI.Pages.Bible;
using Synevan.Bible.DataObjects.Menus;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Tests.Support;

namespace Synevan.Bible.Tests.UI;

/// <summary>
/// The reader through the services as the program registers them, over the content server's sample
/// data (<see cref="ServiceFixture"/>).
/// </summary>
public sealed class BiblePageTests : ScreenContext
{
    [Fact]
    public void ALinkOpensTheChapterAtItsVerse()
    {
        // The reference takes the form book, chapter and verse, separated by dots.
        var reader = Open("JHN.3.16");

        reader.WaitForAssertion(() =>
            Assert.Contains("For God so loved the world", reader.Find("[data-v='3:16']").TextContent));
        // Every element for the opened verse carries the is-target class.
        Assert.All(reader.FindAll("[data-verse='3:16']"), verse => Assert.Contains("is-target", verse.ClassName));
        Assert.Equal("John 3", reader.Find(".reader-passage-button").TextContent);
        Assert.Equal("The Berean Standard Bible, dedicated to the public domain. · Public Domain", reader.Find(".reader-attribution").TextContent);
        // The chapter goes into the history at the verse opened, and the version is kept.
        reader.WaitForAssertion(() =>
        {
            // History is written after the page shows, so the read is retried until the entry
            // appears.
            var last = Service<IReadingHistoryStore>().GetAsync().Result[0];
            Assert.Equal(("jhn", 3, (int?)16, "official:eng_bsb"), (last.Book, last.Chapter, last.Verse, last.Translation));
        });
        // The Reader_Position entry in local storage holds the translation key.
        Assert.Contains("official:eng_bsb", _app.Js.LocalStorage["Reader_Position"]);
    }

    [Fact]
    public async Task NextChapterOpensTheFollowingOne()
    {
        var reader = Open("GEN.1");
        Settle(reader, ".reader-art[aria-label='Painting: The creation']");

        await reader.Find("button[aria-label='Next chapter']").ClickAsync(new());
        // The click only navigates, and the address names the version label. The page changes only
        // once Follow passes the query back.
        Assert.EndsWith("bible?ref=GEN.2&v=BSB", Service<NavigationManager>().Uri);

        Follow(reader);
        reader.WaitForElement("[data-verse='2:1']");
        Assert.Empty(reader.FindAll("[data-verse='1:1']"));
    }

    [Fact]
    public void TheTranslationDialogSwitchesTranslation()
    {
        var reader = Open("JHN.1");
        Settle(reader, ".reader-art");

        reader.Find("button[aria-label='Change translation']").Click();
        reader.WaitForElement("button[aria-label='Back to languages']").Click();
        // The list re-renders after each choice, so each click waits until exactly one matching
        // item is present.
        reader.WaitForAssertion(() => reader.FindAll(".tdlg-item").Single(b => b.TextContent.Contains("Spanish")).Click());
        reader.WaitForAssertion(() => reader.FindAll(".tdlg-item").Single(b => b.TextContent.Contains("Reina")).Click());
        reader.WaitForAssertion(() => Assert.EndsWith("bible?ref=JHN.1&v=RV1909", Service<NavigationManager>().Uri));

        Follow(reader);
        reader.WaitForAssertion(() =>
            Assert.Contains("En el principio era el Verbo", reader.Find("[data-v='1:1']").TextContent));
        Assert.Equal("Reina-Valera 1909, public domain. · Public Domain", reader.Find(".reader-attribution").TextContent);
    }

    [Fact]
    public async Task AHighlightAndANoteAreStored()
    {
        var reader = Open("JHN.1");
        Settle(reader, ".reader-art");
        // Tapping selects verse 1:1, so the Highlight and Note buttons act on it.
        await Tap(reader, "1:1");

        reader.Find("button[aria-label='Highlight']").Click();
        reader.WaitForElement(".reader-swatch[aria-label='Yellow']").Click();
        // Choosing the yellow swatch stores the style "fill" and adds the mark-yellow and
        // mark-fill classes to the verse.
        reader.WaitForElement("[data-verse='1:1'].mark-yellow.mark-fill");

        reader.Find("button[aria-label='Note']").Click();
        reader.WaitForElement("textarea").Input("The Word was there first.");
        reader.FindAll(".mud-dialog button").Single(b => b.TextContent == "Save").Click();

        reader.WaitForAssertion(() => Assert.Equal("The Word was there first.", reader.Find(".reader-verse-note").TextContent));
        var mark = Service<IMarkStore>().Find("jhn", 1, 1);
        Assert.Equal(("yellow", "fill", "The Word was there first."), (mark?.Colour, mark?.Style, mark?.Note));
        // The note also reaches the Reader_Marks entry in local storage.
        Assert.Contains("The Word was there first.", _app.Js.LocalStorage["Reader_Marks"]);
    }

    [Fact]
    public async Task TheStudyPanelOpensForASelectedVerse()
    {
        var reader = Open("JHN.1");
        Settle(reader, ".reader-art");

        await Tap(reader, "1:1");

        var panel = reader.FindComponent<VerseStudyPanel>();
        // The panel receives the tapped verse number.
        Assert.Equal([1], panel.Instance.Verses);
        reader.WaitForAssertion(() => Assert.Contains("already there in the beginning", panel.Find(".verse-study").TextContent));
        Settle(reader, ".verse-study-ref");
        // Clicking a cross reference navigates to that verse in the same version.
        await panel.FindAll("button").First(b => b.TextContent.StartsWith("Hebrews 1:2")).ClickAsync(new());
        Assert.EndsWith("bible?ref=HEB.1.2&v=BSB", Service<NavigationManager>().Uri);
    }

    [Fact]
    public async Task WithTheStudyPanelOnTheRightTheNextChapterOpens()
    {
        // As the app joins it: the router's BibleRoute hands the address to the reader that MainLayout keeps.
        Service<NavigationManager>().NavigateTo("bible?ref=JHN.1&v=BSB");
        // Renders the whole app, so the router and layout host the reader instead of Open.
        IRenderedComponent<IComponent> app = _context.Render<Main>();
        Settle(app, ".reader-art");
        await Tap(app, "1:1");
        await app.Find("button[aria-label='Study notes']").ClickAsync(new());
        await app.WaitForElement("button[aria-label='Dock the study panel on the right']").ClickAsync(new());
        // Waiting for the panel inside the split layout confirms it is docked on the right.
        Settle(app, ".split .verse-study");
        _app.Js.AnswersLater = true;

        // Next chapter's address, as the browser sends it back to the circuit: on its own, after the click.
        await app.InvokeAsync(() => Service<NavigationManager>().NavigateTo("bible?ref=JHN.2&v=BSB"));

        // The header showing John 2 means the reader, with the panel docked, followed the new
        // address.
        app.WaitForAssertion(() => Assert.Equal("John 2", app.Find(".reader-passage-button").TextContent));
    }

    [Theory]
    [InlineData("nonsense", "“nonsense” is not a Bible reference")]
    [InlineData("REV.1", "Berean Standard Bible does not have Revelation")]
    public void WhatCannotBeOpenedIsSaid(string reference, string message)
    {
        // Both an unreadable reference and a book missing from the translation show a message and
        // render no passage.
        var reader = Open(reference);

        reader.WaitForAssertion(() => Assert.Contains(message, reader.Find(".reader-message").TextContent));
        Assert.Empty(reader.FindAll(".reader-passage"));
    }

    /// <summary>
    /// Resolves a service from the bUnit context's container.
    /// </summary>
    private T Service<T>() where T : notnull => _context.Services.GetRequiredService<T>();

    /// <summary>The reader as MainLayout hosts it: shown, under the dialog provider and the menu state.</summary>
    private IRenderedComponent<IComponent> Open(string reference)
    {
        // The sequence numbers are fixed constants, as RenderTreeBuilder expects.
        // MudPopoverProvider and MudDialogProvider host the page's popovers and dialogs, and a
        // MenuState is cascaded under the name "State".
        var host = _context.Render(builder =>
        {
            builder.OpenComponent<MudPopoverProvider>(0);
            builder.CloseComponent();
            builder.OpenComponent<MudDialogProvider>(1);
            builder.CloseComponent();
            builder.OpenComponent<CascadingValue<MenuState>>(2);
            builder.AddComponentParameter(3, "Name", "State");
            builder.AddComponentParameter(4, "Value", new MenuState());
            builder.AddComponentParameter(5, "ChildContent", (RenderFragment)(page =>
            {
                page.OpenComponent<BiblePage>(6);
                page.AddComponentParameter(7, "Active", true);
                // No version is given in the link, and the tests then expect BSB.
                page.AddComponentParameter(8, "Link", new ReaderLink(reference, null, null));
                page.CloseComponent();
            }));
            builder.CloseComponent();
        });
        return host;
    }

    /// <summary>
    /// Waits for the last step of opening, the chapter's painting, and for the render that follows
    /// it, so a click does not land on a button that is being replaced.
    /// </summary>
    private static void Settle(IRenderedComponent<IComponent> reader, string selector)
    {
        reader.WaitForElement(selector);
        // Waiting on an empty action on the renderer's dispatcher lets the render queued after the
        // element finish first.
        reader.InvokeAsync(() => { }).Wait();
    }

    /// <summary>What BibleRoute does when the address changes: hand its query to the reader.</summary>
    private void Follow(IRenderedComponent<IComponent> reader)
    {
        // Reads ref and v from the current address and renders the existing BiblePage with them,
        // as the router would.
        var query = System.Web.HttpUtility.ParseQueryString(new Uri(Service<NavigationManager>().Uri).Query);
        reader.FindComponent<BiblePage>().Render(p => p.Add(x => x.Link, new ReaderLink(query["ref"], query["v"], null)));
    }

    /// <summary>What controls.js reports when a verse is tapped.</summary>
    private static Task Tap(IRenderedComponent<IComponent> reader, string verse)
    {
        var page = reader.FindComponent<BiblePage>();
        // The rectangle is all zeros because no test checks where the tapped verse sits.
        return page.InvokeAsync(() => page.Instance.OnVerseTapped(verse, new AnchorRect(0, 0, 0, 0)));
    }
}
