using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using Synevan.Bible.DataObjects.Reading;

namespace Synevan.Bible.App.UI.Components.Reader;

/// <summary>
/// The book navigator: every book as a button, its chapters beneath it once it is expanded.
///
/// The whole bible is shown at once, Old Testament to New as one continuous list, unless
/// <see cref="TestamentTabs"/> is set; then a Testament toggle picks the one to show, for as long as no search
/// term is entered.
/// </summary>
public partial class BibleNavigator : ComponentBase, IAsyncDisposable
{
    // The expanded book, by book code. It is a single value, which leaves at most one book open at a
    // time: expanding a book reveals its chapters and closes the one open before.
    private string _expanded;
    // The book the navigator was last told about, to notice when it changed.
    private string _lastBook;
    // Whether the reading book's verses are showing, when they are worth showing at all.
    private bool _versesOpen;
    // Whether the New Testament is hidden.
    private bool _newHidden;
    // Whether there are both testaments, so that hiding one is possible at all.
    private bool _bothShown;
    // The testament the tabs are showing.
    private bool _newTab;
    // Whether the reading book still has to be scrolled into view after the next render.
    private bool _reveal = true;
    private ElementReference _root;
    private IJSObjectReference _module;

    [Parameter] public string BookCode { get; set; }
    [Parameter] public int Chapter { get; set; }
    [Parameter] public int ChapterCount { get; set; }
    [Parameter] public int VerseCount { get; set; }
    [Parameter] public int? Verse { get; set; }
    [Parameter] public bool ShowSearch { get; set; }
    [Parameter] public string Search { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> SearchChanged { get; set; }
    [Parameter] public bool TestamentTabs { get; set; }
    [Parameter] public EventCallback OnCollapse { get; set; }
    [Parameter] public EventCallback<bool> OnNewHiddenChanged { get; set; }
    [Parameter] public EventCallback<NavTarget> OnPick { get; set; }

    [Parameter, EditorRequired] public IReadOnlyList<BookEntry> Books { get; set; } = [];

    [Inject] private IJSRuntime JsRuntime { get; set; }

    /// <summary>
    /// A search of only whitespace counts as none, so the tabs stay.
    /// </summary>
    private bool TabsShown => TestamentTabs && Search.Trim().Length == 0;

    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            try { await _module.DisposeAsync(); }
            catch (JSDisconnectedException) { }
        }
        GC.SuppressFinalize(this);
    }

    protected override void OnParametersSet()
    {
        if (BookCode != _lastBook)
        {
            _lastBook = BookCode;
            _expanded = BookCode;
            // The tab follows the new book, so the reading book sits on the tab that is shown.
            _newTab = BookCode is not null && BibleCanon.IsNewTestament(BookCode);
            _reveal = true;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_reveal || BookCode is null)
        {
            return;
        }
        // Cleared before the awaited calls, so renders that happen during them do not scroll
        // again.
        _reveal = false;

        try
        {
            // Imported once and reused, then disposed in DisposeAsync.
            _module ??= await JsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/Synevan.Bible.App.UI/static/js/controls.js");
            await _module.InvokeVoidAsync("revealCurrent", _root, ".nav-book.reading");
        }
        catch (JSDisconnectedException) { }
    }

    private async Task OnSearchChanged(string value)
    {
        // Changing the search term makes the New Testament available again, so as not to leave a filter
        // matching books that are out of reach.
        await SetNewHidden(false);
        // Null from the clear button becomes empty, since Search is trimmed on every render.
        await SearchChanged.InvokeAsync(value ?? string.Empty);
    }

    private Task Collapse()
        // Hiding the New Testament where both are showing reclaims the screen without leaving it behind:
        // the toggle at its head replaces it, and shows the rest once more.
        => !_newHidden && _bothShown ? SetNewHidden(true) : OnCollapse.InvokeAsync();

    private Task SetNewHidden(bool hidden)
    {
        // OnSearchChanged calls this on every keystroke, so the parent hears only real changes.
        if (_newHidden == hidden)
        {
            return Task.CompletedTask;
        }
        _newHidden = hidden;
        return OnNewHiddenChanged.InvokeAsync(hidden);
    }

    private void SetTab(bool newTestament)
    {
        _newTab = newTestament;
        _reveal = true;
    }

    /// <summary>
    /// Clicking the open book closes it.
    /// </summary>
    private void Toggle(string code)
        => _expanded = _expanded == code ? null : code;

    /// <summary>
    /// The reading book takes the chapter count it was given. The floor of 1 keeps one chip for a
    /// book the canon counts as having zero chapters.
    /// </summary>
    private int ChaptersOf(string code)
        => code == BookCode && ChapterCount > 0 ? ChapterCount : Math.Max(1, BibleCanon.ChapterCount(code));

    /// <summary>
    /// The groups to draw, in testament order. With the testament tabs showing, only the chosen testament
    /// is drawn.
    /// </summary>
    private IEnumerable<(string Name, List<BookEntry> Books, bool Last)> Groups()
    {
        var term = Search.Trim();

        var books = Books.Where(b => term.Length == 0
            || b.Name.Contains(term, StringComparison.OrdinalIgnoreCase)).ToList();
        var oldTestament = books.Where(b => !BibleCanon.IsNewTestament(b.Code) && (!TabsShown || !_newTab)).ToList();
        var newTestament = books.Where(b => BibleCanon.IsNewTestament(b.Code) && (!TabsShown || _newTab)).ToList();

        // Set while the groups are enumerated, before the first yield, so the template loop and
        // Collapse both read the value from the latest render.
        _bothShown = oldTestament.Count > 0 && newTestament.Count > 0;

        // With no Old Testament books left, by search or by tab, the New shows even when hidden,
        // so matching books never vanish from the list.
        var showNew = newTestament.Count > 0 && (!_newHidden || oldTestament.Count == 0);

        if (oldTestament.Count > 0)
        {
            // Last marks the group that carries the collapse button, which is the Old Testament
            // when the New is not drawn.
            yield return ("Old Testament", oldTestament, !showNew);
        }
        if (showNew)
        {
            yield return ("New Testament", newTestament, true);
        }
    }

    private Task Pick(string book, int chapter, int? verse) => OnPick.InvokeAsync(new NavTarget(book, chapter, verse));
}
