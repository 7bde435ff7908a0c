/*
 * Loads study material for each selected verse from the injected study service and docks it beside
 * the reader as a resizable panel. When a new selection arrives, OnParametersSetAsync cancels the
 * previous load, fetches every verse concurrently, and stores the results that BuildRenderTree and
 * Sections draw. After each render, OnAfterRenderAsync imports the study script once, attaches it
 * to the captured elements and a .NET reference, and asks it to reveal the panel once a load
 * finishes. Cross-reference buttons and note links from the script both leave through OnNavigate,
 * while DisposeAsync cancels any load and detaches the script.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using Synevan.Bible.App.UI.Common;
using Synevan.Bible.App.UI.Components.Reader;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.DataObjects.Study;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.App.UI.Components.Study;

// Docked study companion for the verse (or verses) the reader is reading. The panel docks either
// at the bottom or on the right of the reader. Every display surface arrives through the study
// service, so the original-language and note pipelines can change without touching this panel.
public class VerseStudyPanel : ComponentBase, IAsyncDisposable
{
    // Starting size of the panel.
    private const int InitialHeight = 260;
    private const int InitialWidth = 420;

    /// <summary>
    /// The dock button shows the icon of the dock it moves to, so a right-docked panel shows the
    /// bottom-dock icon.
    /// </summary>
    private const string DockBottomIcon = Icons.Material.Filled.VerticalSplit;
    private const string DockRightIcon = Icons.Material.Filled.ViewSidebar;
    private const string CloseIcon = Icons.Material.Filled.Close;

    /// <summary>
    /// Replaced on every selection change, so cancelling it abandons only the batch of requests
    /// that is already running.
    /// </summary>
    private CancellationTokenSource _load = new();
    /// <summary>
    /// Key of the last loaded selection, such as "jhn.3.16,17", compared on each parameter set so
    /// that re-renders with the same selection skip the reload.
    /// </summary>
    private string? _loadedKey;
    private IReadOnlyList<VerseStudyInfo> _infos = [];
    /// <summary>
    /// Starts true so that a render during the first awaited load shows the progress bar, not an
    /// empty body.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set when no returned verse has content, and also when the selection is empty, because All
    /// over no items is true.
    /// </summary>
    private bool _unavailable;
    /// <summary>
    /// Written into the section's style as the --study-h and --study-w CSS variables on every
    /// render.
    /// </summary>
    private int _height = InitialHeight;
    private int _width = InitialWidth;
    // The panel, its resize handle, and its scroll region, all handed to the study script when it
    // attaches; the selection reveal works on the panel.
    private ElementReference _panel;
    private ElementReference _handle;
    private ElementReference _body;
    /// <summary>
    /// Imported on the first successful after-render and kept until disposal.
    /// </summary>
    private IJSObjectReference? _module;
    private DotNetObjectReference<VerseStudyPanel>? _self;
    private bool _attached;
    /// <summary>
    /// Raised when a load completes and cleared once revealSelection has been sent to the script.
    /// </summary>
    private bool _revealPending;

    // The chapter the selected verses belong to.
    [Parameter] public int Chapter { get; set; }

    // Docked on the right rather than at the bottom; the toolbar toggle asks for the other dock.
    [Parameter] public bool Right { get; set; }
    /// <summary>
    /// Receives "bottom" or "right", the dock the user asked for; the panel never changes Right
    /// itself and waits for the parent to pass it back.
    /// </summary>
    [Parameter] public EventCallback<string> OnDockChange { get; set; }
    // Toolbar close button.
    [Parameter] public EventCallback OnClose { get; set; }

    [Parameter, EditorRequired] public string Book { get; set; } = string.Empty;
    /// <summary>
    /// Loading sorts these, but the reload key keeps the given order, so [17,16] after [16,17]
    /// loads again.
    /// </summary>
    [Parameter] public IReadOnlyList<int> Verses { get; set; } = [];
    /// <summary>
    /// Maps book codes to display names; a code missing from the map is shown upper-cased, so "gen"
    /// becomes "GEN".
    /// </summary>
    [Parameter] public IReadOnlyDictionary<string, string> BookNames { get; set; } = new Dictionary<string, string>();

    // Follow a cross-reference. The book code is passed on, not the display name.
    [Parameter] public EventCallback<NavTarget> OnNavigate { get; set; }

    [Inject] private IVerseStudyService Study { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

    // Panel-to-reader navigation for the cross-reference links inside the rendered notes.
    [JSInvokable]
    public async Task OnNoteReference(string value)
    {
        // A value that Parse cannot read comes back null and is ignored, so the reader does not
        // move.
        VerseCrossReference? reference = VerseCrossReference.Parse(value);
        if (reference != null) await Navigate(reference);
    }

    /// <summary>
    /// Any count other than one, zero included, gives the count form, for example "3 verses
    /// selected".
    /// </summary>
    private string Heading => Verses.Count == 1
        ? VerseReference.Format(BookName(Book), Chapter, Verses)
        : $"{Verses.Count} verses selected";

    /// <summary>
    /// Feeds the screen-reader status region; it is null once a load has finished with content.
    /// </summary>
    private string? StatusText => _loading ? "Loading the study notes"
        : _unavailable ? "Study notes could not be loaded. Check your connection and try again."
        : null;

    public async ValueTask DisposeAsync()
    {
        // Cancelling before disposing lets a pending load see cancellation and stop instead of
        // writing to a disposed panel.
        await _load.CancelAsync();
        _load.Dispose();
        if (_module != null)
        {
            try
            {
                // The detach call fails once the browser connection is gone, so a disconnect is
                // swallowed during teardown.
                await _module.InvokeVoidAsync("detachStudy");
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException) { }
        }
        _self?.Dispose();
        GC.SuppressFinalize(this);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Invariant culture keeps the numbers in the key formatted the same way in every locale;
        // for book "jhn", chapter 3 and verses [16,17] the key is "jhn.3.16,17".
        string key = string.Create(CultureInfo.InvariantCulture, $"{Book}.{Chapter}.{string.Join(',', Verses)}");
        if (key == _loadedKey) return; // Only a real change of selection reloads.
        _loadedKey = key;

        // The old source is cancelled before it is replaced, so an earlier batch still in flight
        // returns through the cancellation checks below.
        await _load.CancelAsync();
        _load.Dispose();
        _load = new CancellationTokenSource();
        CancellationToken token = _load.Token;
        _loading = true;

        await PerfTimer.BeginAsync(Js, "study panel: load a verse's notes");
        try
        {
            // One request per verse runs concurrently; WhenAll keeps the order of the sorted
            // verses, so a selection of [17,16] yields verse 16 first.
            VerseStudyInfo[] infos = await Task.WhenAll(Verses.Order().Select(v => Study.GetAsync(Book, Chapter, v, token)));
            if (token.IsCancellationRequested) return; // A newer selection owns the panel now.
            _infos = infos;
            _unavailable = infos.All(i => !i.HasContent);
        }
        catch (OperationCanceledException) { return; }
        // Reached only by a load that finished under the current token; cancelled paths return
        // early and leave the newer load in charge of the flag.
        _loading = false;
        _revealPending = true;
        await PerfTimer.EndAsync(Js, "study panel: load a verse's notes");
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Once the script is attached, later renders do nothing unless a finished load still waits
        // for its reveal.
        if (_attached && (!_revealPending || _loading)) return;
        try
        {
            // Import runs here rather than during parameter setting because the element references
            // are filled only after a render.
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/Synevan.Bible.App.UI/static/js/study.js");
            if (!_attached)
            {
                _self ??= DotNetObjectReference.Create(this);
                // Hands the script the panel, handle and scroll region captured during rendering,
                // plus the reference it uses to call OnNoteReference.
                await _module.InvokeVoidAsync("attachStudy", _panel, _handle, _body, _self);
                _attached = true;
            }
            if (_revealPending && !_loading)
            {
                _revealPending = false;
                await _module.InvokeVoidAsync("revealSelection", _panel);
            }
        }
        catch (Exception e) when (e is JSException or InvalidOperationException or JSDisconnectedException) { }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        // The dock-right class is added only when Right is set; the bottom dock uses the plain
        // class.
        builder.AddAttribute(1, "class", "verse-study" + (Right ? " dock-right" : null));
        builder.AddAttribute(2, "data-dock", Right ? "right" : "bottom");
        builder.AddAttribute(3, "style", $"--study-h:{_height}px;--study-w:{_width}px");
        builder.AddAttribute(4, "aria-label", "Study notes");
        builder.AddElementReferenceCapture(5, value => _panel = value);

        // Resize handle.
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "verse-study-handle");
        builder.AddAttribute(8, "role", "separator");
        // A right-docked panel resizes sideways, so its separator is vertical.
        builder.AddAttribute(9, "aria-orientation", Right ? "vertical" : "horizontal");
        builder.AddAttribute(10, "aria-label", "Resize the study panel");
        builder.AddElementReferenceCapture(11, value => _handle = value);
        builder.AddMarkupContent(12, "<span></span>");
        builder.CloseElement();

        // Heading and toolbar.
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "verse-study-head");
        builder.OpenComponent<MudText>(15);
        builder.AddComponentParameter(16, "Typo", Typo.h6);
        builder.AddComponentParameter(17, "HtmlTag", "h2");
        builder.AddComponentParameter(18, "Class", "verse-study-title");
        builder.AddComponentParameter(19, "ChildContent", (RenderFragment)(title => title.AddContent(20, Heading)));
        builder.CloseComponent();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "verse-study-tools");
        builder.OpenElement(23, "span");
        builder.AddAttribute(24, "class", "verse-study-dock-btn");
        builder.OpenComponent<MudIconButton>(25);
        builder.AddComponentParameter(26, "Icon", Right ? DockBottomIcon : DockRightIcon);
        builder.AddComponentParameter(27, "Size", Size.Small);
        // Each click asks for the opposite of the current dock.
        builder.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDockChange.InvokeAsync(Right ? "bottom" : "right")));
        builder.AddComponentParameter(29, "title", Right ? "Dock at the bottom" : "Dock on the right");
        builder.AddComponentParameter(30, "aria-label", Right ? "Dock the study panel at the bottom" : "Dock the study panel on the right");
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudIconButton>(31);
        builder.AddComponentParameter(32, "Icon", CloseIcon);
        builder.AddComponentParameter(33, "Size", Size.Small);
        builder.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClose.InvokeAsync()));
        builder.AddComponentParameter(35, "aria-label", "Close the study panel");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Screen-reader status.
        builder.OpenElement(36, "span");
        builder.AddAttribute(37, "class", "sr-only");
        builder.AddAttribute(38, "role", "status");
        builder.AddContent(39, StatusText);
        builder.CloseElement();

        // Scroll region.
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "verse-study-body");
        builder.AddElementReferenceCapture(42, value => _body = value);
        // The body shows a progress bar while loading, a single verse's sections directly, and
        // otherwise one expansion panel per verse.
        if (_loading)
        {
            builder.OpenComponent<MudProgressLinear>(43);
            builder.AddComponentParameter(44, "Indeterminate", true);
            builder.AddComponentParameter(45, "Color", Color.Primary);
            builder.AddComponentParameter(46, "aria-label", "Loading");
            builder.CloseComponent();
        }
        else if (_infos.Count == 1)
        {
            builder.AddContent(47, Sections(_infos[0]));
        }
        else
        {
            builder.OpenComponent<MudExpansionPanels>(48);
            builder.AddComponentParameter(49, "MultiExpansion", true);
            builder.AddComponentParameter(50, "Elevation", 0);
            builder.AddComponentParameter(51, "Dense", true);
            builder.AddComponentParameter(52, "ChildContent", (RenderFragment)(panels =>
            {
                foreach (VerseStudyInfo info in _infos)
                {
                    panels.OpenComponent<MudExpansionPanel>(53);
                    // Every verse panel starts open, and MultiExpansion lets them all stay open
                    // together.
                    panels.AddComponentParameter(54, "Expanded", true);
                    panels.AddComponentParameter(55, "Text", Name(info));
                    panels.AddComponentParameter(56, "ChildContent", Sections(info));
                    panels.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    // The original-language column (when there is one) beside the notes and cross references.
    private RenderFragment Sections(VerseStudyInfo info) => builder =>
    {
        // The original-language column and the has-original layout class appear only when the
        // verse carries original text.
        bool hasOriginal = !string.IsNullOrEmpty(info.OriginalText);
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "verse-study-sections" + (hasOriginal ? " has-original" : null));
        if (hasOriginal)
        {
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "verse-study-col verse-study-original-col");
            builder.AddMarkupContent(64, "<div class=\"verse-study-label\">Original language</div>");
            builder.OpenElement(65, "div");
            builder.AddAttribute(66, "class", "verse-study-original " + info.OriginalLanguage);
            builder.AddAttribute(67, "lang", info.OriginalLanguage);
            // Only the language code "hbo" is laid out right-to-left; every other code runs
            // left-to-right.
            builder.AddAttribute(68, "dir", info.OriginalLanguage == "hbo" ? "rtl" : "ltr");
            builder.AddContent(69, info.OriginalText);
            builder.CloseElement();
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "verse-study-credit");
            builder.AddContent(72, info.OriginalAttribution);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "verse-study-col");
        if (!string.IsNullOrEmpty(info.NotesHtml))
        {
            builder.AddMarkupContent(75, "<div class=\"verse-study-label\">Notes</div>");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "verse-study-notes");
            // The notes are inserted as markup rather than escaped text, so their formatting and
            // embedded links survive.
            builder.AddContent(78, (MarkupString)info.NotesHtml);
            builder.CloseElement();
            // The credit line accompanies the notes and is left out whenever no notes are shown.
            builder.AddMarkupContent(79, "<div class=\"verse-study-credit\">Tyndale Open Study Notes, Tyndale House Publishers, CC BY-SA 4.0</div>");
        }
        if (info.CrossReferences.Count > 0)
        {
            builder.AddMarkupContent(80, "<div class=\"verse-study-label\">Cross references</div>");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "verse-study-refs");
            foreach (VerseCrossReference reference in info.CrossReferences)
            {
                builder.OpenElement(83, "button");
                builder.AddAttribute(84, "type", "button");
                builder.AddAttribute(85, "class", "verse-study-ref");
                // Each button's handler captures its own reference, because the foreach variable
                // is a fresh variable on each pass.
                builder.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigate(reference)));
                builder.AddContent(87, reference.Display(BookName(reference.Book)));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // The message depends on the panel-wide flag: if both verses of two are empty, each shows
        // the connection message, but if only one is empty it reads "No study material for this
        // verse."
        if (!info.HasContent)
        {
            builder.OpenComponent<MudText>(88);
            builder.AddComponentParameter(89, "Typo", Typo.body2);
            builder.AddComponentParameter(90, "Class", "mud-text-secondary");
            builder.AddComponentParameter(91, "ChildContent", (RenderFragment)(text => text.AddContent(92,
                _unavailable ? "Study notes could not be loaded. Check your connection and try again." : "No study material for this verse.")));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    private string BookName(string code) => BookNames.GetValueOrDefault(code, code.ToUpperInvariant());

    /// <summary>
    /// Formats a single-verse reference, used as the title of each expansion panel.
    /// </summary>
    private string Name(VerseStudyInfo info) => VerseReference.Format(BookName(info.Book), info.Chapter, [info.Verse]);

    /// <summary>
    /// Passes the book code, not the display name, along with chapter and verse.
    /// </summary>
    private Task Navigate(VerseCrossReference reference) =>
        OnNavigate.InvokeAsync(new NavTarget(reference.Book, reference.Chapter, reference.Verse));
}
