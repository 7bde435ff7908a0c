/*
 * Shows one chapter of a translation, or a growing run of chapters in scroll mode, and lets the
 * reader move between passages, select verses and mark them. OnParametersSetAsync hands each new
 * link to OpenAsync, which picks the translation, book and chapter from the link, the reading
 * history and the saved position, loads the book and records the visit. Moving never changes the
 * page directly: Go navigates to a new address, which comes back as a new Link and is opened the
 * same way. The render tree is written by hand; BuildChapter cuts each chapter around its
 * paintings, and WithVerses rewrites the passage markup so every run of verse text is a span that
 * controls.js reports through OnVerseTapped. Taps fill the selection, which drives the verse bar,
 * the highlight sheet and the study panel, while mark and layout events only trigger re-renders.
 */
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Synevan.Bible.App.UI.Components.Controls;
using Synevan.Bible.App.UI.Components.Reader;
using Synevan.Bible.App.UI.Components.Search;
using Synevan.Bible.App.UI.Components.Study;
using Synevan.Bible.DataObjects.Artwork;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Menus;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.App.UI.Pages.Bible;

/// <summary>
///     The reader: one chapter of one translation, its paintings, the
///     reader's marks on its verses and the study panel for the verses
///     selected. MainLayout keeps it in the tree, hidden while another page
///     shows, so coming back finds it as it was left.
/// </summary>
/// <remarks>
///     Every move to another passage or translation goes through the
///     address (<c>bible?ref=…&amp;v=…</c>), so what is on screen is always
///     what the address says and can be shared, reloaded and gone back to.
/// </remarks>
public partial class BiblePage : ComponentBase, IAsyncDisposable
{
    /// <summary>The version read when the link names none and no place has been saved.</summary>
    private const string DefaultTranslation = "official:eng_bsb";

    /// <summary>Where an empty link starts when nothing has been read yet, as the home page offers.</summary>
    private const string DefaultBook = "jhn";

    /// <summary>
    /// The script module is imported lazily, on the first render that has a book, and is then
    /// reused for observeTaps, revealCurrent and detach.
    /// </summary>
    private const string ControlsModule = "./_content/Synevan.Bible.App.UI/static/js/controls.js";

    /// <summary>In scroll mode the next chapter is added once the end is this close (px).</summary>
    private const int ScrollAhead = 600;

    /// <summary>The highlight colours and styles offered; stored marks naming others are not drawn.</summary>
    private static readonly string[] Colours = ["yellow", "green", "blue", "pink"];
    /// <summary>
    /// Styles[0] is both the starting style of the highlight sheet and the style drawn for a stored
    /// mark whose style is not in this list.
    /// </summary>
    private static readonly string[] Styles = ["fill", "underline"];

    /// <summary>
    /// Narrow is used for the translation, settings and note dialogs.
    /// </summary>
    private static readonly DialogOptions Narrow = new() { MaxWidth = MaxWidth.Small, FullWidth = true };
    /// <summary>
    /// Wide is used for the navigator, search and painting dialogs.
    /// </summary>
    private static readonly DialogOptions Wide = new() { MaxWidth = MaxWidth.Medium, FullWidth = true };

    /// <summary>
    /// Cancelled only in DisposeAsync; every open's token is linked to it, so disposal also stops a
    /// load that is still running.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Replaced by each OpenAsync; cancelling the previous one makes an earlier, slower load return
    /// without touching the page.
    /// </summary>
    private CancellationTokenSource? _opening;
    /// <summary>
    /// The link last handed to OpenAsync, compared with Link by ==, so a re-render that passes the
    /// same link does not reload the chapter.
    /// </summary>
    private ReaderLink? _opened;
    /// <summary>
    /// Whether the previous parameter set was active, so the bars are reset once per return to the
    /// page rather than on every parameter set.
    /// </summary>
    private bool _wasActive;

    private BibleCatalogue? _catalogue;
    private CatalogueTranslation? _translation;
    /// <summary>
    /// The translation's books in catalogue order, used for the navigator and for running on into
    /// the book before or after.
    /// </summary>
    private IReadOnlyList<BookEntry> _books = [];
    /// <summary>
    /// Book names by code, handed to the study panel.
    /// </summary>
    private IReadOnlyDictionary<string, string> _bookNames = new Dictionary<string, string>();
    private BibleBook? _book;
    private string _bookCode = DefaultBook;
    /// <summary>
    /// The first chapter shown; it is also the chapter whose target verses are set apart.
    /// </summary>
    private int _chapter = 1;
    // The last chapter shown: in scroll mode the following chapters are added as the reader reaches
    // the end, otherwise it is the chapter itself.
    private int _lastChapter = 1;
    // The verses the link named, set apart in the text.
    private IReadOnlyList<int> _target = [];
    /// <summary>
    /// A warning shown above the text; null shows nothing.
    /// </summary>
    private string? _message;
    private bool _loading;
    /// <summary>
    /// Fetched once, the first time a chapter opens with pictures on, and then kept for the page's
    /// life.
    /// </summary>
    private ArtworkIndex? _artwork;

    /// <summary>
    /// Verse numbers of the selection, all in _selectedChapter; being sorted, Min is always the
    /// first verse.
    /// </summary>
    private readonly SortedSet<int> _selected = [];
    /// <summary>
    /// In scroll mode this can be a later chapter than _chapter, so every selection action uses it
    /// rather than _chapter.
    /// </summary>
    private int _selectedChapter;
    private bool _studyOpen;
    private bool _highlightOpen;
    private string _highlightStyle = Styles[0];
    /// <summary>
    /// The split pane's divider position, kept while the panel closes and opens again.
    /// </summary>
    private double _split = 60;
    // The search dialog's last words, so it opens again with them.
    private string? _searchQuery;
    // What to scroll into view after the next render.
    private string? _reveal;

    /// <summary>
    /// The outer element, handed to revealCurrent as the element to scroll within.
    /// </summary>
    private ElementReference _root;
    /// <summary>
    /// Replaced whenever the passage is rendered into or out of the split pane.
    /// </summary>
    private ElementReference _passage;
    /// <summary>
    /// Id of the passage element that controls.js currently watches for taps.
    /// </summary>
    private string? _observed;
    private IJSObjectReference? _module;
    /// <summary>
    /// Created once and passed to controls.js so the script can call OnVerseTapped; disposed with
    /// the page.
    /// </summary>
    private DotNetObjectReference<BiblePage>? _self;
    /// <summary>
    /// Created on the first render and removed in DisposeAsync.
    /// </summary>
    private IScrollListener? _scroll;

    /// <summary>True while the reader is the page on screen.</summary>
    [Parameter] public bool Active { get; set; }

    /// <summary>What to open.</summary>
    [Parameter] public ReaderLink? Link { get; set; }

    /// <summary>
    /// Cascaded from the layout and possibly absent, so it is only used through ?.
    /// </summary>
    [CascadingParameter(Name = "State")] public MenuState? State { get; set; }

    [Inject] private ICatalogueService Catalogue { get; set; } = null!;
    [Inject] private IBibleReader Reader { get; set; } = null!;
    [Inject] private IArtworkService Artwork { get; set; } = null!;
    [Inject] private IMarkStore Marks { get; set; } = null!;
    [Inject] private IReadingPositionStore Positions { get; set; } = null!;
    [Inject] private IReadingHistoryStore History { get; set; } = null!;
    [Inject] private ILayoutService LayoutService { get; set; } = null!;
    [Inject] private IDialogService Dialogs { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IScrollListenerFactory ScrollListeners { get; set; } = null!;

    /// <summary>
    /// Passages has one entry more than the book has chapters and is indexed from 1 by chapter
    /// number: 22 entries give 21 chapters. With no book it is 0, which disables chapter moves.
    /// </summary>
    private int ChapterCount => _book is null ? 0 : _book.Passages.Count - 1;

    /// <summary>
    /// Any dock value other than "right" puts the study panel below the passage.
    /// </summary>
    private bool StudyRight => LayoutService.Settings.StudyDock == "right";

    private string Heading => _book is null ? "Choose a passage" : $"{_book.Name} {_chapter}";

    /// <summary>
    /// A verse reported by controls.js: its <c>data-verse</c> value, "chapter:verse". Taps toggle the
    /// verse in the selection, which stays within one chapter; with study notes on, the study panel
    /// follows the selection.
    /// </summary>
    [JSInvokable]
    public Task OnVerseTapped(string verse, AnchorRect rect) => InvokeAsync(async () =>
    {
        // A null verse becomes an empty string, which splits into one part and is ignored. "3:16"
        // gives chapter 3 and verse 16; NumberStyles.None turns away signs and spaces, so "-3:16"
        // or " 3:16" does nothing.
        var parts = (verse ?? string.Empty).Split(':');
        if (_book is null || parts.Length != 2
            || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var chapter)
            || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var number))
        {
            return;
        }

        // Tapping in another chapter (possible in scroll mode) starts a new selection there, so
        // the selection never spans chapters.
        if (chapter != _selectedChapter)
        {
            _selected.Clear();
            _selectedChapter = chapter;
        }
        // Remove returns false when the verse was not selected, which makes a tap a toggle.
        if (!_selected.Remove(number))
        {
            _selected.Add(number);
        }

        // Untapping the last verse also closes the study panel and highlight sheet through
        // ClearSelection.
        if (_selected.Count == 0)
        {
            ClearSelection();
        }
        else if (LayoutService.Settings.StudyNotes)
        {
            // The panel is only opened here; a selection change never closes it while verses
            // remain selected.
            _studyOpen = true;
        }
        // The render comes before the history write, so the tap shows without waiting for storage.
        StateHasChanged();

        // The verse reached is kept with the chapter in the history, so "continue" comes back to it.
        if (_selected.Contains(number))
        {
            // Only a verse being added is stored; untapping one leaves the history as it was.
            await History.SetVerseAsync(_bookCode, chapter, number);
        }
    });

    public async ValueTask DisposeAsync()
    {
        // Cancelling first makes any OpenAsync still awaiting on a linked token stop before the
        // sources are disposed.
        _lifetime.Cancel();
        _opening?.Dispose();
        _lifetime.Dispose();
        // Both subscriptions come from OnInitialized; removing them keeps the services from
        // calling back into a disposed page.
        Marks.Changed -= OnMarksChanged;
        LayoutService.MajorUpdateOccurred -= OnLayoutChanged;
        if (_scroll is not null)
        {
            _scroll.OnScroll -= OnContentScroll;
            await _scroll.DisposeAsync();
        }
        if (_module is not null)
        {
            try
            {
                // detach stops controls.js watching the passage element. A disconnected JS runtime
                // at teardown throws JSDisconnectedException, which is ignored because there is
                // nothing left to release on that side.
                await _module.InvokeVoidAsync("detach", _passage);
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }
        _self?.Dispose();
        GC.SuppressFinalize(this);
    }

    protected override void OnInitialized()
    {
        // Both handlers are removed again in DisposeAsync.
        Marks.Changed += OnMarksChanged;
        LayoutService.MajorUpdateOccurred += OnLayoutChanged;
    }

    /// <summary>
    /// Each time the reader comes on screen the bars are made collapsible again (the page before may
    /// have pinned them); a link it has not opened yet is opened.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // A hidden page loads nothing. A link that arrives while it is hidden still differs from
        // _opened, so it is opened when the page becomes active again.
        if (!Active)
        {
            _wasActive = false;
            return;
        }
        // Only the change from hidden to shown resets the bars; later parameter sets while shown
        // leave them as the user left them.
        if (!_wasActive)
        {
            _wasActive = true;
            State?.Update(false,
            [
                new MenuStateItem { Title = "AppTopBar", Visible = true, CanCollapse = true },
                new MenuStateItem { Title = "AppBottomBar", Visible = true, CanCollapse = true }
            ]);
        }
        // The same link again means returning to the page, which keeps its chapter, scroll
        // position and selection.
        if (Link is null || Link == _opened)
        {
            return;
        }
        // Set before awaiting, so a parameter set arriving during the load does not start the same
        // link a second time.
        _opened = Link;
        await OpenAsync(Link);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Created here because the listener needs JS, which is only available once the page
            // has rendered.
            _scroll = ScrollListeners.Create("#contentScroll");
            _scroll.OnScroll += OnContentScroll;
        }
        // Until a book is shown there is no passage element to watch or to reveal.
        if (_book is null)
        {
            return;
        }
        try
        {
            // The passage element is a new one when the study panel moves it in or out of the split,
            // so taps are observed again on whichever element is there now.
            if (_observed != _passage.Id)
            {
                // Imported once and kept; ??= skips the import on later renders.
                _module ??= await Js.InvokeAsync<IJSObjectReference>("import", ControlsModule);
                // One reference serves every observeTaps call, even when the passage element
                // changes.
                _self ??= DotNetObjectReference.Create(this);
                _observed = _passage.Id;
                await _module.InvokeVoidAsync("observeTaps", _passage, _self);
            }
            // A reveal is held back while the page is hidden and is done on the first render once
            // it is active again.
            if (_reveal is { } selector && Active)
            {
                // Cleared before the call so each reveal scrolls only once, not on every later
                // render.
                _reveal = null;
                await _module!.InvokeVoidAsync("revealCurrent", _root, selector);
            }
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// Opens what the link names: its reference, else the last chapter read, else John 1; in its
    /// version, else the saved one, else the default, else the first. What cannot be opened is said
    /// on the page, with the bar still there to choose something else.
    /// </summary>
    private async Task OpenAsync(ReaderLink link)
    {
        // Cancelling the earlier open makes it return at its next token check instead of
        // overwriting this one.
        _opening?.Cancel();
        _opening = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        var token = _opening.Token;
        // The old chapter and selection are dropped at once, so the progress bar shows alone while
        // loading.
        _loading = true;
        _message = null;
        _book = null;
        ClearSelection();
        try
        {
            // The catalogue is loaded once and kept; one that came back with no translations is
            // asked for again on the next open.
            if (_catalogue is not { Translations.Count: > 0 })
            {
                _catalogue = await Catalogue.LoadAsync(token);
            }
            // Marks are loaded before the text is shown so the first render already draws them.
            await Marks.LoadAsync();

            var reference = VerseReference.Parse(link.Ref ?? string.Empty);
            // The history is read only when the link has no reference, and its first entry
            // supplies the book, chapter and verse.
            var last = string.IsNullOrWhiteSpace(link.Ref) ? (await History.GetAsync()).FirstOrDefault() : null;
            var saved = await Positions.GetAsync();
            // The version named in the link (by its link name) wins, then the saved one, then the
            // default, then the first in the catalogue. A link with an unknown version and nothing
            // saved opens the default if the catalogue has it.
            var translation = _catalogue.FindByName(link.Version ?? string.Empty)
                              ?? (saved is not null ? _catalogue.Find(saved.Translation) : null)
                              ?? _catalogue.Find(DefaultTranslation)
                              ?? _catalogue.Translations.FirstOrDefault();
            // Checked after the awaits: a newer open has taken over, so this one must not change
            // the page.
            if (token.IsCancellationRequested)
            {
                return;
            }
            if (translation is null)
            {
                _message = "No Bible versions are available. Check your connection and try again.";
                return;
            }
            // The translation is set before the reference checks so the bar's passage, version and
            // search buttons work even when a message is shown.
            SetTranslation(translation);

            // A reference that is given but does not parse is reported; an empty one falls back to
            // the history and then to the default book.
            if (reference is null && !string.IsNullOrWhiteSpace(link.Ref))
            {
                _message = $"“{link.Ref}” is not a Bible reference, so it cannot be opened.";
                return;
            }
            // History books are lowercased to match the codes. With no reference and an empty
            // history this gives DefaultBook, chapter 1.
            _bookCode = reference?.Book ?? last?.Book.ToLowerInvariant() ?? DefaultBook;
            _chapter = _lastChapter = reference?.Chapter ?? last?.Chapter ?? 1;
            // The check is skipped when the translation lists no books, and the load is tried
            // anyway.
            if (_books.Count > 0 && !_books.Any(b => b.Code == _bookCode))
            {
                _message = $"{translation.Name.English} does not have {BookName(_bookCode)}.";
                return;
            }

            var result = await Reader.LoadBookAsync(translation, _bookCode, token);
            if (token.IsCancellationRequested)
            {
                return;
            }
            if (result.Book is null)
            {
                _message = result.Message ?? "This book could not be loaded.";
                return;
            }
            // Opening chapter 30 of a book with 29 passage entries (28 chapters) stops here with
            // "has 28 chapters".
            var count = result.Book.Passages.Count - 1;
            if (_chapter > count)
            {
                _message = $"{result.Book.Name} has {count} chapters, so there is no chapter {_chapter}.";
                return;
            }

            // The book is set only after every check has passed, so rendering never sees a book
            // with a chapter it lacks.
            _book = result.Book;
            _target = reference?.Verses ?? [];
            // The verse to reach is the link's At, else the first verse named, else the verse kept
            // in the history.
            var at = link.At ?? (_target.Count > 0 ? _target[0] : last?.Verse);
            // Without a verse the chapter opens at its top, wherever the page was scrolled before.
            _reveal = at is > 1 ? $"[data-verse=\"{_chapter}:{at}\"]" : ".reader-bar";
            // The text is rendered before the position, history and paintings are saved or
            // fetched, so it shows without waiting for them.
            _loading = false;
            StateHasChanged();

            // Only the translation key is saved; the chapter goes into the history.
            await Positions.SaveAsync(new ReadingPosition(translation.Key));
            // Entry needs _book, which is set by now.
            await History.AddAsync(Entry(_chapter));
            if (at is { } verse)
            {
                await History.SetVerseAsync(_bookCode, _chapter, verse);
            }
            // Paintings come last; a render follows when they arrive.
            await LoadArtworkAsync(token);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // Only the open still current clears the flag, so a cancelled load does not hide the
            // progress bar of the one that replaced it.
            if (!token.IsCancellationRequested)
            {
                _loading = false;
            }
        }
    }

    private void SetTranslation(CatalogueTranslation translation)
    {
        _translation = translation;
        // The translation's book codes in catalogue order, each with its English name.
        _books = translation.BookCodes(_catalogue!.BooksOrdered)
            .Select(code => new BookEntry(code, EnglishName(code)))
            .ToList();
        // Names keyed by book code, as the study panel looks them up.
        _bookNames = _books.ToDictionary(b => b.Code, b => b.Name);
    }

    /// <summary>Paintings are fetched only while they are shown, and then kept.</summary>
    private async Task LoadArtworkAsync(CancellationToken token)
    {
        // With pictures off nothing is fetched; turning them on later reaches this again through
        // OnLayoutChanged.
        if (!LayoutService.Settings.ShowImages || _artwork is not null)
        {
            return;
        }
        _artwork = await Artwork.GetAsync(token);
        StateHasChanged();
    }

    /// <summary>
    /// The history label uses the book's name in the translation, e.g. "John 3", and the entry
    /// records the book's chapter count, so it must only be built while _book is set.
    /// </summary>
    private ReadingHistoryEntry Entry(int chapter) => new(_translation!.Key, BibleCatalogue.LinkName(_translation),
        _bookCode, chapter, ChapterCount, $"{_book!.Name} {chapter}");

    /// <summary>
    /// A code missing from the English names yields a default pair whose Value is null, so the
    /// uppercased code is shown instead: "jhn" becomes "JHN".
    /// </summary>
    private string EnglishName(string code)
        => _catalogue?.BookNamesEnglish.FirstOrDefault(n => string.Equals(n.Key, code, StringComparison.OrdinalIgnoreCase)).Value
           ?? code.ToUpperInvariant();

    /// <summary>The open book goes by its name in the translation, any other by its English name.</summary>
    private string BookName(string code)
        => _book is not null && _book.Code == code ? _book.Name : EnglishName(code);

    // ------------------------------------------------------------------ //
    //  Moving.                                                           //
    // ------------------------------------------------------------------ //

    private void Go(NavTarget target, CatalogueTranslation? translation = null)
    {
        // At most one verse goes into the link.
        IEnumerable<int> verses = target.Verse is { } v ? [v] : [];
        // Nothing changes here: the new address comes back as a new Link, and OnParametersSetAsync
        // opens it. The version goes in by its link name, the one given or else the current one,
        // escaped for the query string.
        Navigation.NavigateTo($"bible?ref={VerseReference.ToLinkCode(target.Book, target.Chapter, verses)}"
                              + $"&v={Uri.EscapeDataString(BibleCatalogue.LinkName(translation ?? _translation!))}");
    }

    /// <summary>The chapter before, running back into the book before at its last chapter.</summary>
    private NavTarget? PreviousChapter()
    {
        if (_book is null)
        {
            return null;
        }
        // Within the book nothing has to be loaded to know the chapter before exists.
        if (_chapter > 1)
        {
            return new NavTarget(_bookCode, _chapter - 1, null);
        }
        // At chapter 1 of the first book the index is 0 and there is no chapter before, which
        // disables the previous buttons.
        var index = _books.ToList().FindIndex(b => b.Code == _bookCode);
        // The chapter count of the book before comes from BibleCanon, since that book is not
        // loaded; Math.Max keeps a count of 0 from giving chapter 0.
        return index > 0 ? new NavTarget(_books[index - 1].Code, Math.Max(1, BibleCanon.ChapterCount(_books[index - 1].Code)), null) : null;
    }

    /// <summary>The chapter after the last one shown, running on into the next book.</summary>
    private NavTarget? NextChapter()
    {
        if (_book is null)
        {
            return null;
        }
        // Uses _lastChapter so that in scroll mode, after chapters 3 to 5 of a 21-chapter book are
        // shown, "next" is chapter 6.
        if (_lastChapter < ChapterCount)
        {
            return new NavTarget(_bookCode, _lastChapter + 1, null);
        }
        var index = _books.ToList().FindIndex(b => b.Code == _bookCode);
        // A book missing from the list gives index -1 and no next chapter, as does the last book.
        return index >= 0 && index + 1 < _books.Count ? new NavTarget(_books[index + 1].Code, 1, null) : null;
    }

    /// <summary>
    /// In scroll mode the next chapter of the book follows on as the reader scrolls near the end; a
    /// chapter that fits on the screen is not scrolled, and leaves it to the buttons at its end.
    /// </summary>
    private void OnContentScroll(object? sender, ScrollEventArgs e)
    {
        // The next chapter is added only when the reader has scrolled and the bottom is within
        // ScrollAhead: with ScrollTop 1000, ClientHeight 800 and ScrollHeight 2300, 1800 is not
        // below 1700, so chapter _lastChapter + 1 is added. Scroll mode stops at the book's last
        // chapter.
        if (!Active || _book is null || LayoutService.Settings.ReaderMode != "scroll" || _lastChapter >= ChapterCount
            || e.ScrollTop <= 0 || e.ScrollTop + e.ClientHeight < e.ScrollHeight - ScrollAhead)
        {
            return;
        }
        // The count grows at once; the new section appears on the render queued below.
        _lastChapter++;
        var entry = Entry(_lastChapter);
        // The listener's event is handled on the renderer's context through InvokeAsync.
        InvokeAsync(async () =>
        {
            StateHasChanged();
            await History.AddAsync(entry);
        });
    }

    private async Task OpenNavigatorAsync()
    {
        // VerseCount is 0 when the chapter is outside VerseCounts; Verse is the first selected
        // verse, or null with no selection.
        var parameters = new DialogParameters<BibleNavigatorDialog>
        {
            { d => d.Books, _books },
            { d => d.BookCode, _bookCode },
            { d => d.Chapter, _chapter },
            { d => d.ChapterCount, ChapterCount },
            { d => d.VerseCount, _book is not null && _chapter < _book.VerseCounts.Count ? _book.VerseCounts[_chapter] : 0 },
            { d => d.Verse, _selected.Count > 0 ? _selected.Min : null },
            { d => d.ShowSearch, true },
        };
        // ShowAsync returns the dialog's reference; awaiting its Result waits until the dialog
        // closes.
        var result = await (await Dialogs.ShowAsync<BibleNavigatorDialog>(null, parameters, Wide)).Result;
        // Only a closed dialog that returned a NavTarget moves the page.
        if (result is { Canceled: false, Data: NavTarget target })
        {
            Go(target);
        }
    }

    private async Task OpenTranslationsAsync()
    {
        var parameters = new DialogParameters<TranslationDialog>
        {
            { d => d.Catalogue, _catalogue ?? BibleCatalogue.Empty },
            { d => d.Selected, _translation },
        };
        var result = await (await Dialogs.ShowAsync<TranslationDialog>(null, parameters, Narrow)).Result;
        if (result is { Canceled: false, Data: CatalogueTranslation translation })
        {
            // Changing translation keeps the book and chapter but drops any verse.
            Go(new NavTarget(_bookCode, _chapter, null), translation);
        }
    }

    private async Task OpenSearchAsync()
    {
        // The search button is disabled until a translation is set, which also sets the catalogue,
        // so the ! below hold when it is clicked.
        var parameters = new DialogParameters<SearchDialog>
        {
            { d => d.Catalogue, _catalogue! },
            { d => d.Translation, _translation! },
            { d => d.Book, _bookCode },
            { d => d.Query, _searchQuery },
        };
        var result = await (await Dialogs.ShowAsync<SearchDialog>(null, parameters, Wide)).Result;
        if (result is { Canceled: false, Data: SearchDialogResult found })
        {
            // The words are kept only when a hit is chosen; cancelling leaves the earlier ones.
            _searchQuery = found.Query;
            Go(new NavTarget(found.Hit.Book, found.Hit.Chapter, found.Hit.Verse));
        }
    }

    private async Task OpenSettingsAsync()
        => await (await Dialogs.ShowAsync<ReaderSettingsDialog>(Narrow)).Result;

    private async Task OpenArtworkAsync(ArtworkImage image)
    {
        // The painting's book code is lowercased before lookup, as codes are elsewhere.
        var parameters = new DialogParameters<ArtworkDialog>
        {
            { d => d.Image, image },
            { d => d.BookName, BookName(image.Place.Book.ToLowerInvariant()) },
        };
        await (await Dialogs.ShowAsync<ArtworkDialog>(null, parameters, Wide)).Result;
    }

    // ------------------------------------------------------------------ //
    //  The selected verses.                                              //
    // ------------------------------------------------------------------ //

    private void ClearSelection()
    {
        // Leaves _selectedChapter and does not render; callers render afterwards.
        _selected.Clear();
        _studyOpen = false;
        _highlightOpen = false;
    }

    private async Task HighlightAsync(string colour)
    {
        // Closes the sheet whatever the store does; the click's EventCallback renders the page
        // afterwards.
        _highlightOpen = false;
        // The list is a copy of the selection taken when the call starts.
        await Marks.HighlightAsync(_bookCode, _selectedChapter, _selected.ToList(), colour, _highlightStyle);
    }

    private Task BookmarkAsync() => Marks.BookmarkAsync(_bookCode, _selectedChapter, _selected.ToList());

    private async Task RemoveMarksAsync()
    {
        // One removal per selected verse.
        foreach (var verse in _selected.ToList())
        {
            await Marks.RemoveAsync(_bookCode, _selectedChapter, verse);
        }
    }

    /// <summary>
    /// A note belongs to one verse: with several selected it goes on the first. The dialog gives the
    /// new text, an empty text to delete, or nothing when cancelled.
    /// </summary>
    private async Task NoteAsync()
    {
        // Called only from the verse bar, which exists only while verses are selected, so Min has
        // a value.
        var verse = _selected.Min;
        var parameters = new DialogParameters<NoteDialog>
        {
            { d => d.Note, Marks.Find(_bookCode, _selectedChapter, verse)?.Note ?? string.Empty },
            { d => d.Reference, VerseReference.Format(BookName(_bookCode), _selectedChapter, [verse]) },
            { d => d.Hint, _selected.Count > 1 ? $"The note is kept with verse {verse}." : null },
        };
        var result = await (await Dialogs.ShowAsync<NoteDialog>(null, parameters, Narrow)).Result;
        if (result is { Canceled: false, Data: string text })
        {
            // An empty text becomes null, which removes the note.
            await Marks.SetNoteAsync(_bookCode, _selectedChapter, verse, text.Length == 0 ? null : text);
        }
    }

    /// <summary>
    /// InvokeAsync puts the re-render on the renderer's context, whatever thread raised the event.
    /// </summary>
    private void OnMarksChanged(object? sender, EventArgs e) => InvokeAsync(StateHasChanged);

    /// <summary>
    /// A layout change re-renders and, with a chapter open, fetches paintings if pictures were just
    /// turned on.
    /// </summary>
    private void OnLayoutChanged(object? sender, MajorUpdateEventArgs e) => InvokeAsync(async () =>
    {
        StateHasChanged();
        if (_book is not null)
        {
            await LoadArtworkAsync(_lifetime.Token);
        }
    });

    // ------------------------------------------------------------------ //
    //  The page.                                                         //
    // ------------------------------------------------------------------ //

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site; each helper method is wrapped in its own
        // region so its numbers do not clash with these.
        var settings = LayoutService.Settings;
        builder.OpenElement(0, "div");
        // has-study is added only when the panel sits below the passage; docked right it lives
        // inside the split pane.
        builder.AddAttribute(1, "class", $"reader reader-mode-{settings.ReaderMode} reader-style-{settings.ReaderStyle}"
                                         + (settings.RedLetter ? " red-letter" : null)
                                         + (_studyOpen && !StudyRight ? " has-study" : null));
        // Captured for revealCurrent.
        builder.AddElementReferenceCapture(2, value => _root = value);

        // A hidden reader must not take over the title of the page on screen.
        if (Active)
        {
            builder.OpenComponent<PageTitle>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(title => title.AddContent(5, "Synevan | " + Heading)));
            builder.CloseComponent();
        }
        // The heading is for screen readers only.
        builder.OpenElement(6, "h1");
        builder.AddAttribute(7, "class", "sr-only");
        builder.AddContent(8, Heading);
        builder.CloseElement();

        // The bar, and under it the actions for the selected verses, stay in reach as the text scrolls.
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "reader-head");
        // The bar is rebuilt on every render, so its buttons always reflect the current chapter
        // and translation.
        builder.OpenRegion(11);
        BuildBar(builder);
        builder.CloseRegion();
        if (_selected.Count > 0)
        {
            builder.OpenRegion(12);
            BuildVerseBar(builder);
            builder.CloseRegion();
        }
        builder.CloseElement();

        // The progress bar and a message can show together, since a message is set before the
        // finally block clears the loading flag.
        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(13);
            builder.AddComponentParameter(14, "Indeterminate", true);
            builder.AddComponentParameter(15, "Color", Color.Primary);
            builder.AddComponentParameter(16, "aria-label", "Loading");
            builder.CloseComponent();
        }
        if (_message is not null)
        {
            builder.OpenComponent<MudAlert>(17);
            builder.AddComponentParameter(18, "Severity", Severity.Warning);
            builder.AddComponentParameter(19, "Class", "reader-message my-4");
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(text => text.AddContent(21, _message)));
            builder.CloseComponent();
        }

        if (_book is not null)
        {
            // Docked right, the passage and the study panel are two fragments of the split pane;
            // otherwise the panel follows the passage. Switching between them creates a new
            // passage element, which OnAfterRenderAsync observes again.
            if (_studyOpen && StudyRight)
            {
                builder.OpenComponent<SplitPane>(22);
                builder.AddComponentParameter(23, "First", (RenderFragment)BuildPassage);
                builder.AddComponentParameter(24, "Second", (RenderFragment)BuildStudy);
                builder.AddComponentParameter(25, "Position", _split);
                // The divider position is written back so it survives the panel closing and
                // opening again.
                builder.AddComponentParameter(26, "PositionChanged", EventCallback.Factory.Create<double>(this, value => _split = value));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenRegion(27);
                BuildPassage(builder);
                builder.CloseRegion();
                if (_studyOpen)
                {
                    builder.OpenRegion(28);
                    BuildStudy(builder);
                    builder.CloseRegion();
                }
            }
        }

        // The sheet stays in the tree; whether it is open follows _highlightOpen both ways.
        builder.OpenComponent<BottomSheet>(29);
        builder.AddComponentParameter(30, "Open", _highlightOpen);
        builder.AddComponentParameter(31, "OpenChanged", EventCallback.Factory.Create<bool>(this, open => _highlightOpen = open));
        builder.AddComponentParameter(32, "Title", "Highlight");
        builder.AddComponentParameter(33, "ChildContent", (RenderFragment)BuildHighlightChoice);
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "reader-bar");

        // Computed on each render; the button is disabled when it is null, so the ! in the click
        // handler holds whenever the button can be clicked.
        var previous = PreviousChapter();
        builder.OpenComponent<MudIconButton>(2);
        builder.AddComponentParameter(3, "Icon", Icons.Material.Filled.ChevronLeft);
        builder.AddComponentParameter(4, "aria-label", "Previous chapter");
        builder.AddComponentParameter(5, "Disabled", previous is null);
        builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(previous!)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(7);
        builder.AddComponentParameter(8, "Class", "reader-passage-button");
        builder.AddComponentParameter(9, "aria-label", "Choose a passage");
        builder.AddComponentParameter(10, "Disabled", _translation is null);
        builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenNavigatorAsync));
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(text => text.AddContent(13, Heading)));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(14);
        builder.AddComponentParameter(15, "Class", "reader-version-button");
        builder.AddComponentParameter(16, "aria-label", "Change translation");
        builder.AddComponentParameter(17, "Disabled", _translation is null);
        builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenTranslationsAsync));
        builder.AddAttribute(19, "ChildContent", (RenderFragment)(text =>
            text.AddContent(20, _translation is null ? "Version" : BibleCatalogue.LinkName(_translation))));
        builder.CloseComponent();

        builder.OpenComponent<MudSpacer>(21);
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(22);
        builder.AddComponentParameter(23, "Icon", Icons.Material.Filled.Search);
        builder.AddComponentParameter(24, "aria-label", "Search this translation");
        builder.AddComponentParameter(25, "Disabled", _translation is null);
        builder.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSearchAsync));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(27);
        builder.AddComponentParameter(28, "Icon", Icons.Material.Filled.FormatSize);
        builder.AddComponentParameter(29, "aria-label", "Reading settings");
        builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSettingsAsync));
        builder.CloseComponent();

        // Same as the previous button, using the chapter after the last one shown.
        var next = NextChapter();
        builder.OpenComponent<MudIconButton>(31);
        builder.AddComponentParameter(32, "Icon", Icons.Material.Filled.ChevronRight);
        builder.AddComponentParameter(33, "aria-label", "Next chapter");
        builder.AddComponentParameter(34, "Disabled", next is null);
        builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(next!)));
        builder.CloseComponent();

        builder.CloseElement();
    }

    private void BuildPassage(RenderTreeBuilder builder)
    {
        // The split pane renders this on its own, and may do so after OpenAsync has let go of the book.
        if (_book is null)
        {
            return;
        }
        var settings = LayoutService.Settings;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "reader-passage");
        // The font stack is optional; the size is formatted invariantly so a fractional size is
        // written with a point, as CSS requires.
        builder.AddAttribute(2, "style", (settings.ReaderFontStack is { } font ? $"font-family:{font};" : null)
                                         + string.Create(CultureInfo.InvariantCulture, $"font-size:{settings.ReaderFontSize}px"));
        // A null value leaves the dir attribute out, so left-to-right is the default.
        builder.AddAttribute(3, "dir", _translation?.IsRightToLeft == true ? "rtl" : null);
        // Paged text turns with the arrow keys once it has the focus.
        builder.AddAttribute(4, "tabindex", settings.ReaderMode == "paged" ? "0" : null);
        builder.AddElementReferenceCapture(5, value => _passage = value);

        // In scroll mode there is one section per chapter shown; keying each section by its number
        // keeps the elements of earlier sections when another chapter is added.
        for (var chapter = _chapter; chapter <= _lastChapter; chapter++)
        {
            builder.OpenElement(6, "section");
            builder.SetKey(chapter);
            builder.AddAttribute(7, "class", "reader-chapter");
            BuildChapter(builder, chapter);
            builder.CloseElement();
        }

        // The buttons at the end name their chapters, unlike the bar's arrows.
        var previous = PreviousChapter();
        var next = NextChapter();
        builder.OpenElement(8, "nav");
        builder.AddAttribute(9, "class", "reader-end");
        builder.AddAttribute(10, "aria-label", "Chapters");
        if (previous is not null)
        {
            builder.OpenComponent<MudButton>(11);
            builder.AddComponentParameter(12, "StartIcon", Icons.Material.Filled.ChevronLeft);
            builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(previous)));
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(text =>
                text.AddContent(15, $"{BookName(previous.Book)} {previous.Chapter}")));
            builder.CloseComponent();
        }
        if (next is not null)
        {
            builder.OpenComponent<MudButton>(16);
            builder.AddComponentParameter(17, "EndIcon", Icons.Material.Filled.ChevronRight);
            builder.AddComponentParameter(18, "Variant", Variant.Outlined);
            builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Go(next)));
            builder.AddAttribute(20, "ChildContent", (RenderFragment)(text =>
                text.AddContent(21, $"{BookName(next.Book)} {next.Chapter}")));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The translation's copyright and licences, as the About page says the reader shows them. A book is
        // only loaded for a translation, so with the passage there is one.
        var attribution = _translation!.Attribution;
        // Licence keys missing from the catalogue give null names, which OfType<string> drops.
        var licences = string.Join(", ", _translation.LicenseKeys
            .Select(key => _catalogue!.Licenses.GetValueOrDefault(key)?.Name).OfType<string>());
        if (!string.IsNullOrEmpty(attribution) || licences.Length > 0)
        {
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "reader-attribution");
            // The attribution is a link only when there is both text and an address; it opens in a
            // new tab with noopener.
            if (!string.IsNullOrEmpty(attribution) && !string.IsNullOrEmpty(_translation.AttributionUrl))
            {
                builder.OpenElement(24, "a");
                builder.AddAttribute(25, "href", _translation.AttributionUrl);
                builder.AddAttribute(26, "target", "_blank");
                builder.AddAttribute(27, "rel", "noopener");
                builder.AddContent(28, attribution);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(29, attribution);
            }
            // The separator appears only when there is both an attribution and at least one
            // licence name.
            builder.AddContent(30, !string.IsNullOrEmpty(attribution) && licences.Length > 0 ? " · " : null);
            builder.AddContent(31, licences);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// One chapter: its text, cut where its paintings go when pictures are on, with every verse's
    /// text marked for taps, marks and the selection.
    /// </summary>
    private void BuildChapter(RenderTreeBuilder builder, int chapter)
    {
        // With pictures off or not yet fetched the chapter is cut nowhere.
        var art = LayoutService.Settings.ShowImages && _artwork is not null
            ? _artwork.ForChapter(_bookCode, chapter)
            : ChapterArtwork.None;
        // Keyed by verse number for the per-span lookups in AppendVerseOpen.
        var marks = Marks.ForChapter(_bookCode, chapter).ToDictionary(m => m.Verse);
        // Shared across every part of the chapter, so only a verse's first span gets v-start and
        // the note's title.
        var started = new HashSet<int>();
        // Carried by ref across the parts; 0, before the first marker, means text that is not
        // verse text.
        var verse = 0;
        foreach (var part in ChapterParts.Split(_book!.Passages[chapter], chapter, art))
        {
            if (part.Image is not { } image)
            {
                // The rewritten markup is inserted as raw markup, not as text.
                builder.AddMarkupContent(0, WithVerses(part.Html!, chapter, ref verse, marks, started));
                continue;
            }
            builder.OpenElement(1, "button");
            builder.AddAttribute(2, "type", "button");
            // The slot becomes a class, e.g. reader-art-left for a slot named Left.
            builder.AddAttribute(3, "class", $"reader-art reader-art-{part.Slot.ToString().ToLowerInvariant()}");
            builder.AddAttribute(4, "style", $"--fig-colour:{image.Colour}");
            builder.AddAttribute(5, "aria-label", "Painting: " + image.Place.Title);
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenArtworkAsync(image)));
            builder.OpenElement(7, "img");
            builder.AddAttribute(8, "src", image.Thumb);
            // The empty alt keeps the thumbnail out of screen readers; the button's label names
            // the painting.
            builder.AddAttribute(9, "alt");
            builder.AddAttribute(10, "loading", "lazy");
            builder.AddAttribute(11, "decoding", "async");
            builder.AddAttribute(12, "crossorigin", "anonymous");
            builder.AddAttribute(13, "style", "aspect-ratio:" + image.AspectRatio);
            builder.CloseElement();
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "reader-art-title");
            builder.AddContent(16, image.Place.Title);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Wraps each run of a verse's text in a span whose <c>data-verse</c> ("chapter:verse") is what
    /// controls.js reports on a tap, with classes for the verse's marks. The verse starts at each
    /// <c>data-v="chapter:verse"</c> marker and runs on across tags, and across the parts a chapter is
    /// cut into; headings are not verse text. The passage is sanitised markup, so a '&gt;' only ends a tag.
    /// </summary>
    private string WithVerses(string html, int chapter, ref int verse, IReadOnlyDictionary<int, VerseMark> marks,
        HashSet<int> started)
    {
        // Room for the added span tags beyond the source length.
        var output = new StringBuilder(html.Length + 512);
        // Depth of open h3/h4 headings; text inside them is never wrapped.
        var heading = 0;
        var i = 0;
        while (i < html.Length)
        {
            // Text runs from i up to the next '<', or to the end when there is none.
            var open = html.IndexOf('<', i);
            var end = open < 0 ? html.Length : open;
            if (end > i)
            {
                // A run is wrapped only inside a verse, outside headings and when it is not only
                // whitespace, so blank space between tags is left as is.
                if (verse > 0 && heading == 0 && !html.AsSpan(i, end - i).IsWhiteSpace())
                {
                    // Every run gets its own span, so a verse crossing tags becomes several spans
                    // with the same data-verse.
                    AppendVerseOpen(output, chapter, verse, marks, started).Append(html, i, end - i).Append("</span>");
                }
                else
                {
                    output.Append(html, i, end - i);
                }
            }
            // A '<' with no '>' after it is copied with the rest of the text unchanged and ends
            // the scan.
            var close = open < 0 ? -1 : html.IndexOf('>', open);
            if (close < 0)
            {
                output.Append(html, end, html.Length - end);
                break;
            }

            // "<h3" or "<h4" opens a heading, "</h3" or "</h4" closes one.
            if (open + 2 < html.Length && html[open + 1] == 'h' && html[open + 2] is '3' or '4')
            {
                heading++;
            }
            else if (open + 3 < html.Length && html[open + 1] == '/' && html[open + 2] == 'h' && html[open + 3] is '3' or '4')
            {
                // Held at 0 so a stray closing tag does not make the depth negative.
                heading = Math.Max(0, heading - 1);
            }
            // The marker is looked for only inside the tag text: in chapter 3, data-v="3:16"
            // starts verse 16.
            var marker = VerseMarker().Match(html, open, close - open + 1);
            if (marker.Success)
            {
                // A marker for another chapter, such as data-v="4:1" inside chapter 3, sets the
                // verse to 0, so the text after it is not wrapped.
                verse = marker.Groups[1].Value == chapter.ToString(CultureInfo.InvariantCulture)
                    ? int.Parse(marker.Groups[2].Value, CultureInfo.InvariantCulture)
                    : 0;
            }
            // The tag itself is copied unchanged.
            output.Append(html, open, close - open + 1);
            i = close + 1;
        }
        return output.ToString();
    }

    private StringBuilder AppendVerseOpen(StringBuilder output, int chapter, int verse,
        IReadOnlyDictionary<int, VerseMark> marks, HashSet<int> started)
    {
        // Add is true only the first time a verse is seen in this chapter.
        var first = started.Add(verse);
        output.Append("<span class=\"v");
        if (first)
        {
            output.Append(" v-start");
        }
        // Selection classes apply only in the chapter the selection belongs to.
        if (chapter == _selectedChapter && _selected.Contains(verse))
        {
            output.Append(" is-selected");
        }
        // Target verses are set apart only in the first chapter shown, the one the link named.
        if (chapter == _chapter && _target.Contains(verse))
        {
            output.Append(" is-target");
        }
        marks.TryGetValue(verse, out var mark);
        // An unknown colour draws no highlight; an unknown style draws as Styles[0].
        if (mark?.Colour is { } colour && Colours.Contains(colour))
        {
            output.Append(" mark-").Append(colour).Append(" mark-").Append(Styles.Contains(mark.Style) ? mark.Style : Styles[0]);
        }
        if (mark?.Bookmark == true)
        {
            output.Append(" is-bookmarked");
        }
        if (mark?.Note is not null)
        {
            output.Append(" has-note");
        }
        // The data-verse value is what OnVerseTapped parses back into chapter and verse.
        output.Append("\" data-verse=\"").Append(chapter).Append(':').Append(verse).Append('"');
        // The note is HTML-encoded for the attribute and added only to the verse's first span.
        if (first && mark?.Note is { } note)
        {
            output.Append(" title=\"").Append(WebUtility.HtmlEncode(note)).Append('"');
        }
        return output.Append('>');
    }

    private void BuildStudy(RenderTreeBuilder builder)
    {
        builder.OpenComponent<VerseStudyPanel>(0);
        builder.AddComponentParameter(1, "Book", _bookCode);
        // The panel studies the selected chapter, which in scroll mode may differ from the first
        // one shown.
        builder.AddComponentParameter(2, "Chapter", _selectedChapter);
        builder.AddComponentParameter(3, "Verses", _selected.ToList());
        builder.AddComponentParameter(4, "BookNames", _bookNames);
        builder.AddComponentParameter(5, "Right", StudyRight);
        builder.AddComponentParameter(6, "OnDockChange", EventCallback.Factory.Create<string>(this, dock => LayoutService.SetStudyDock(dock)));
        // Closing the panel keeps the selection.
        builder.AddComponentParameter(7, "OnClose", EventCallback.Factory.Create(this, () => _studyOpen = false));
        builder.AddComponentParameter(8, "OnNavigate", EventCallback.Factory.Create<NavTarget>(this, target => Go(target)));
        builder.CloseComponent();
    }

    private void BuildVerseBar(RenderTreeBuilder builder)
    {
        // Selected verses without a mark are dropped, so marks can hold fewer entries than the
        // selection.
        var marks = _selected.Select(v => Marks.Find(_bookCode, _selectedChapter, v)).OfType<VerseMark>().ToList();
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "reader-verse-bar");
        builder.AddAttribute(2, "role", "toolbar");
        builder.AddAttribute(3, "aria-label", "Selected verses");

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "reader-verse-ref");
        builder.AddContent(6, VerseReference.Format(BookName(_bookCode), _selectedChapter, _selected));
        builder.CloseElement();

        // A note is shown in the bar only when one verse is selected.
        if (_selected.Count == 1 && marks.FirstOrDefault()?.Note is { } note)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "reader-verse-note");
            builder.AddContent(9, note);
            builder.CloseElement();
        }

        // The filled icon shows only when every selected verse has a mark and every mark is
        // bookmarked.
        var bookmarked = marks.Count == _selected.Count && marks.All(m => m.Bookmark);
        List<(string Icon, string Label, Func<Task> Action)> actions =
        [
            (Icons.Material.Filled.BorderColor, "Highlight", () => Set(() => _highlightOpen = true)),
            (bookmarked ? Icons.Material.Filled.Bookmark : Icons.Material.Filled.BookmarkBorder, "Bookmark", BookmarkAsync),
            (Icons.Material.Filled.EditNote, "Note", NoteAsync),
            (Icons.Material.Filled.MenuBook, "Study notes", () => Set(() => _studyOpen = true)),
        ];
        // Remove is offered only when at least one selected verse has a mark.
        if (marks.Count > 0)
        {
            actions.Add((Icons.Material.Filled.Delete, "Remove marks", RemoveMarksAsync));
        }
        actions.Add((Icons.Material.Filled.Close, "Clear the selection", () => Set(ClearSelection)));
        foreach (var (icon, label, action) in actions)
        {
            builder.OpenComponent<MudIconButton>(10);
            // Keyed by label because the list of actions changes with the marks.
            builder.SetKey(label);
            builder.AddComponentParameter(11, "Icon", icon);
            builder.AddComponentParameter(12, "aria-label", label);
            builder.AddComponentParameter(13, "title", label);
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, action));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Wraps a synchronous change as a completed task so it fits the actions' Func&lt;Task&gt;.
    /// </summary>
    private static Task Set(Action change)
    {
        change();
        return Task.CompletedTask;
    }

    private void BuildHighlightChoice(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudToggleGroup<string>>(0);
        builder.AddComponentParameter(1, "Value", _highlightStyle);
        builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, style => _highlightStyle = style));
        builder.AddComponentParameter(3, "SelectionMode", SelectionMode.SingleSelection);
        builder.AddComponentParameter(4, "Color", Color.Primary);
        builder.AddComponentParameter(5, "Size", Size.Small);
        builder.AddComponentParameter(6, "aria-label", "Highlight style");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(items =>
        {
            items.OpenComponent<MudToggleItem<string>>(8);
            items.AddComponentParameter(9, "Value", "fill");
            items.AddComponentParameter(10, "Text", "Fill");
            items.CloseComponent();
            items.OpenComponent<MudToggleItem<string>>(11);
            items.AddComponentParameter(12, "Value", "underline");
            items.AddComponentParameter(13, "Text", "Underline");
            items.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "reader-swatches");
        foreach (var colour in Colours)
        {
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "type", "button");
            builder.AddAttribute(18, "class", $"reader-swatch mark-{colour} mark-fill");
            // The colour's first letter is capitalised for the label: "yellow" gives "Yellow".
            builder.AddAttribute(19, "aria-label", char.ToUpperInvariant(colour[0]) + colour[1..]);
            // foreach gives each closure its own colour.
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HighlightAsync(colour)));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Captures the chapter and verse of a data-v marker; a match taking longer than 250 ms throws
    /// RegexMatchTimeoutException.
    /// </summary>
    [GeneratedRegex("data-v=\"([0-9]+):([0-9]+)\"", RegexOptions.None, 250)]
    private static partial Regex VerseMarker();
}
