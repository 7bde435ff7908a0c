using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Synevan.Bible.App.UI.Shared.Layouts;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.DataObjects.Search;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.App.UI.Pages.Search;

/// <summary>
/// The full-screen place search: a Bible version, a text box, matching passages as
/// snippets, opening one back in the Bible on the version searched. The query, version
/// and book are in the address, so the page survives a reload.
/// </summary>
/// <remarks>
/// The Close button returns to the last place read (<see cref="IReadingHistoryStore"/>),
/// falling back to the Bible when nothing has been read yet.
/// </remarks>
[Layout(typeof(MainLayout))]
[Route("/search")]
public sealed partial class SearchPage : IDisposable
{
    /// <summary>The default when the address has no version and no place has been saved.</summary>
    private const string DefaultTranslation = "official:eng_bsb";

    /// <summary>
    /// Lives as long as the page and is cancelled in Dispose.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();

    private BibleCatalogue _catalogue = BibleCatalogue.Empty;
    private CatalogueTranslation? _translation;

    /// <summary>True while the catalogue loads.</summary>
    private bool _loading = true;

    /// <summary>What to look for (the Bible search's <c>?q=</c>).</summary>
    [Parameter, SupplyParameterFromQuery(Name = "q")]
    public string? Q { get; set; }

    /// <summary>The version searched, by its link name (the Bible page's <c>?v=</c>); the reading one when none is named.</summary>
    [Parameter, SupplyParameterFromQuery(Name = "v")]
    public string? V { get; set; }

    /// <summary>
    /// Only this book is searched (<c>?b=</c>); empty searches the whole Bible.
    /// </summary>
    [Parameter, SupplyParameterFromQuery(Name = "b")]
    public string? B { get; set; }

    [Inject] private ICatalogueService Catalogue { get; set; } = default!;
    [Inject] private IReadingPositionStore Positions { get; set; } = default!;
    [Inject] private IReadingHistoryStore History { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// Mirrors each committed query into the address (without a navigation): a reload
    /// carries on where it left off. Keeps the version and book as they are.
    /// </summary>
    private async Task KeepInAddressAsync(string? query)
    {
        // The version is always written, so a reload keeps the one searched even when the address
        // first had none; B is passed through trimmed, Q is replaced by the committed query.
        string address = $"search?v={Uri.EscapeDataString(BibleCatalogue.LinkName(_translation!))}";
        if (!string.IsNullOrWhiteSpace(B))
            address += "&b=" + Uri.EscapeDataString(B.Trim());
        if (!string.IsNullOrWhiteSpace(query))
            address += "&q=" + Uri.EscapeDataString(query.Trim());

        try
        {
            // replaceState changes the address without a Blazor navigation, so the page is not
            // re-initialised and the search results stay on screen.
            await Js.InvokeVoidAsync("history.replaceState", null!, string.Empty, address);
        }
        catch (JSException)
        {
            // The address stays as it was when the script call fails.
        }
    }

    /// <summary>Back to the last place read, replacing the search in the browser history.</summary>
    private async Task CloseAsync()
    {
        IReadOnlyList<ReadingHistoryEntry> history = await History.GetAsync();

        // The newest history entry comes first; replace keeps Back from returning to the search.
        Navigation.NavigateTo(history.Count > 0 ? history[0].Href : "bible", replace: true);
    }

    protected override async Task OnInitializedAsync()
    {
        _catalogue = await Catalogue.LoadAsync(_lifetime.Token);

        // The address's version wins; otherwise the saved place's version, then the default, then the catalogue's first.
        ReadingPosition? saved = await Positions.GetAsync();

        // FindByName matches the link name from the address, while Find takes the stored
        // identifier; a null from each step falls through to the next, and an empty catalogue
        // leaves _translation null, which the page shows as no versions available.
        _translation = _catalogue.FindByName(V)
                       ?? (saved is not null ? _catalogue.Find(saved.Translation) : null)
                       ?? _catalogue.Find(DefaultTranslation)
                       ?? _catalogue.Translations.FirstOrDefault();
        // Cleared only after a version is chosen, so BibleSearch never renders with a half-set
        // state.
        _loading = false;
    }

    /// <summary>An exact place to open: in the Bible page, on the version searched in.</summary>
    private void Open(SearchHit hit)
    {
        // _translation is set whenever results can be opened, because BibleSearch is rendered only
        // when it is not null.
        Navigation.NavigateTo(
            $"bible?ref={VerseReference.ToLinkCode(hit.Book, hit.Chapter, [hit.Verse])}" +
            $"&v={Uri.EscapeDataString(BibleCatalogue.LinkName(_translation!))}");
    }

    public void Dispose()
    {
        // Cancels a catalogue load still running when the page is left, before the source is
        // disposed.
        _lifetime.Cancel();
        _lifetime.Dispose();
    }
}
