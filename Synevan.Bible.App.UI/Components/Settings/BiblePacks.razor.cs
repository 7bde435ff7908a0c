/*
 * A Blazor component builds its settings section by hand in BuildRenderTree, so every render reads
 * the fields below. ReloadAsync loads the catalogue first, because the language list, the
 * installed list and the lookup of the last-read version all come from it. Each version's per-row
 * state lives in _states, keyed by translation key, and the rows read it through StateOf.
 * Downloads, update checks and deletes change their entry and then call RefreshInstalledAsync to
 * re-read what the device holds. All async work takes a token from _lifetime, so disposing the
 * component cancels it.
 */
namespace Synevan.Bible.App.UI.Components.Settings;

using Interfaces.Services;
using DataObjects.Catalogue;
using DataObjects.Packs;
using DataObjects.Reading;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using MudBlazor;

using System.Threading;

/// <summary>
/// Lets the reader manage Bible versions: download a version to read it offline, cancel a
/// download in progress, check downloaded versions for updates and delete them. A version that
/// can only be read with a connection is marked "Online only" rather than offered for download.
/// </summary>
public class BiblePacks : ComponentBase, IDisposable {

    /// <summary>How many languages are listed before the rest are folded behind a button.</summary>
    private const int CollapsedSize = 10;

    /// <summary>
    /// Cancels on leaving the page. Every download is a connection and a disk write, and the
    /// user can press back before it ends; without this it would run to completion for a page
    /// that is no longer there and write through <see cref="ComponentBase.StateHasChanged"/> on a
    /// page that is gone.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();

    /// <summary>
    /// Holds the Empty value until LoadAsync returns; nothing reads it in a render before then,
    /// because _loading stops the render early.
    /// </summary>
    private BibleCatalogue _catalogue = BibleCatalogue.Empty;
    /// <summary>
    /// The full list derived from the catalogue. _matchingLanguages is that list filtered by
    /// _search and _showAll, and it is recomputed at each place where either of those changes.
    /// </summary>
    private IReadOnlyList<LanguageEntry> _languages = [];
    private IReadOnlyList<LanguageEntry> _matchingLanguages = [];
    /// <summary>
    /// Kept sorted by version label, ignoring case in the current culture. It feeds the "On this
    /// device" rows and the list that CheckAllAsync walks.
    /// </summary>
    private IReadOnlyList<CatalogueTranslation> _installed = [];
    /// <summary>
    /// The open language's preferred versions that match the search. Only ApplyVersionFilterAsync
    /// rebuilds it.
    /// </summary>
    private IReadOnlyList<CatalogueTranslation> _versions = [];

    /// <summary>
    /// Current progress, and the message of the last failure, for each version key.
    /// </summary>
    private readonly Dictionary<string, PackState> _states = [];

    /// <summary>
    /// Null means the language list is showing; otherwise it is the code of the open language, and
    /// the search filters that language's versions instead.
    /// </summary>
    private string? _language;
    /// <summary>
    /// One search box serves both levels, so switching level clears this and the previous term
    /// can't filter the other list.
    /// </summary>
    private string _search = string.Empty;
    private bool _showAll;
    /// <summary>
    /// Starts true so the first render shows only the progress bar while OnInitializedAsync is
    /// still awaiting.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True while CheckAllAsync runs. It disables the check button and changes its label.
    /// </summary>
    private bool _checking;

    /// <summary>
    /// The framework sets these injected services before OnInitializedAsync runs; default! only
    /// quiets the nullable warning.
    /// </summary>
    [Inject]
    private ICatalogueService Catalogue { get; set; } = default!;

    [Inject]
    private IPackService Packs { get; set; } = default!;

    [Inject]
    private IReadingPositionStore Positions { get; set; } = default!;

    /// <summary>How many matching languages are hidden to keep the list shorter.</summary>
    private int HiddenLanguages => _showAll || _search.Length > 0
        ? 0
        : Math.Max(0, _matchingLanguages.Count - CollapsedSize);

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
        if (disposing) {
            // Cancelling before disposing also stops each running download, since their token
            // sources are linked to this one, as well as an update check that is in progress.
            _lifetime.Cancel();
            _lifetime.Dispose();
        }
    }

    /// <summary>
    /// Blazor renders once while this is pending, which is when the progress bar shows.
    /// </summary>
    protected override Task OnInitializedAsync() => ReloadAsync();

    /// <summary>
    /// Also bound to the "Try again" button, so it must be safe to run again: it keeps the current
    /// search and _showAll when it rebuilds the language list.
    /// </summary>
    private async Task ReloadAsync() {
        _loading = true;
        _catalogue = await Catalogue.LoadAsync(_lifetime.Token);
        _languages = CatalogueLanguages.Of(_catalogue);
        _matchingLanguages = CatalogueLanguages.Filter(_languages, _search, _showAll);

        await RefreshInstalledAsync();

        //
        // Open at the language of the version the reader was last in. They almost certainly
        // meant to switch versions, not to choose a language.
        //
        ReadingPosition? position = await Positions.GetAsync();
        // A saved position may name a version the catalogue doesn't list; then Find gives null and
        // the page stays on the language list.
        CatalogueTranslation? current = position is null ? null : _catalogue.Find(position.Translation);
        if (current is not null)
            await ChooseLanguageAsync(current.LanguageCode);

        _loading = false;
    }

    /// <summary>Reads which versions this device holds, and records what is known of each.</summary>
    private async Task RefreshInstalledAsync() {
        // Takes the loaded catalogue, which is why this runs only after LoadAsync.
        IReadOnlyList<InstalledPack> packs = await Packs.ListInstalledAsync(_catalogue);

        foreach (InstalledPack pack in packs) {
            // Entries for versions no longer installed aren't touched here; DeleteAsync resets its
            // own entry before calling this.
            PackState? current = _states.GetValueOrDefault(pack.Translation.Key);

            // A running download's record is left alone.
            _states[pack.Translation.Key] = current?.Busy == true
                ? current
                : (current ?? PackState.Empty) with { Info = pack.Info };
        }

        // Sorting here means the installed section keeps the same order however a download or
        // delete changed the set.
        _installed = [.. packs.Select(p => p.Translation).OrderBy(CatalogueLanguages.VersionLabel, StringComparer.CurrentCultureIgnoreCase)];
    }

    /// <summary>
    /// Asks about every installed version in turn. Fills each version's status as it answers
    /// rather than all at once.
    /// </summary>
    private async Task CheckAllAsync() {
        // The render disables the button while this is true, so a second loop can't start
        // alongside the first.
        _checking = true;

        try {
            // Works on a copy taken at the start, so a version installed during the check isn't
            // asked about until the next check.
            foreach (CatalogueTranslation translation in _installed.ToList()) {
                PackUpdateStatus status = await Packs.CheckForUpdateAsync(translation, _lifetime.Token);
                PackState? state = _states.GetValueOrDefault(translation.Key);

                // A version that is downloading keeps its record, so its status from this check is
                // dropped rather than written over the running download's state.
                if (state is not null && !state.Busy) {
                    _states[translation.Key] = state with { Update = status };
                    // Re-rendering per answer lets each row show its result as it arrives;
                    // otherwise only the handler's own awaits and its end would trigger renders.
                    StateHasChanged();
                }
            }
        } catch (OperationCanceledException) {
            //
            // Left the page. What had arrived stays on screen.
            //
        } finally {
            // Reset in finally so the button comes back after a cancellation or any other
            // exception.
            _checking = false;
        }
    }

    /// <summary>Opens a language. Clears the filter so the versions are shown in full.</summary>
    private async Task ChooseLanguageAsync(string code) {
        _language = code;
        _search = string.Empty;
        await ApplyVersionFilterAsync();
    }

    /// <summary>
    /// Also collapses the language list again by clearing _showAll.
    /// </summary>
    private void BackToLanguages() {
        _language = null;
        _search = string.Empty;
        _showAll = false;
        _matchingLanguages = CatalogueLanguages.Filter(_languages, _search, _showAll);
    }

    private void ShowAll() {
        _showAll = true;
        _matchingLanguages = CatalogueLanguages.Filter(_languages, _search, _showAll);
    }

    /// <summary>
    /// A null value is treated as an empty search.
    /// </summary>
    private async Task OnSearchChangedAsync(string value) {
        _search = value ?? string.Empty;

        // The same text filters either the languages or the open language's versions, whichever is
        // showing.
        if (_language is null)
            _matchingLanguages = CatalogueLanguages.Filter(_languages, _search, _showAll);
        else
            await ApplyVersionFilterAsync();
    }

    private async Task ApplyVersionFilterAsync() {
        // Trimmed so stray spaces, as in "  abc ", still match a label that contains "abc"; an
        // empty term keeps every preferred version.
        string term = _search.Trim();

        // Only versions marked IsPreferred are listed. Both callers run this with _language set,
        // so the empty-string fallback is never reached from them.
        _versions = [.. _catalogue.InLanguage(_language ?? string.Empty)
            .Where(t => t.IsPreferred)
            .Where(t => term.Length == 0
                || CatalogueLanguages.VersionLabel(t).Contains(term, StringComparison.OrdinalIgnoreCase))];

        //
        // Fetch what is known about each listed version that has no record yet; those already
        // tracked keep theirs.
        //
        foreach (CatalogueTranslation translation in _versions.Where(t => !_states.ContainsKey(t.Key))) {
            // Fetched one version at a time. Keys already present, whether from the installed list
            // or a download, keep their record, so their Info and Update aren't replaced.
            _states[translation.Key] = PackState.Empty with { Info = await Packs.GetInfoAsync(translation) };
        }
    }

    /// <summary>Downloads the version, reporting its fraction and cancelling where a button offers it.</summary>
    private async Task DownloadAsync(CatalogueTranslation translation) {
        // Linked to _lifetime, so leaving the page also cancels the download; it is stored in the
        // row state so the Cancel button can reach it.
        CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        // The pack held before the download, if any. A cancelled update goes back to showing the
        // installed version rather than Download.
        PackInfo? before = StateOf(translation).Info;

        // A fresh record drops the old Update status and Error. Busy makes the row show the bar
        // and Cancel button, and makes CheckAllAsync skip this version.
        _states[translation.Key] = new PackState(before, Busy: true, Fraction: 0, Error: null) { Cancel = cts };

        // Progress<T> runs its callback on the context captured here, the component's, so
        // StateHasChanged may be called from it.
        IProgress<PackProgress> progress = new Progress<PackProgress>(
            p => {
                // Copies the current record with `with`, so Info, Busy and Cancel survive each
                // report.
                _states[translation.Key] = _states[translation.Key] with { Fraction = p.Fraction };
                StateHasChanged();
            });

        try {
            // The catalogue's book order is passed along with the version and the token.
            PackResult result = await Packs.DownloadAsync(translation, _catalogue.BooksOrdered, progress, cts.Token);
            // A new record without Cancel or Update, so the Cancel button has nothing left to
            // cancel. On cancellation the catch restores the earlier pack with no error.
            _states[translation.Key] = new PackState(result.Info, Busy: false, Fraction: 0, Error: result.Error);
        } catch (OperationCanceledException) {
            //
            // Cancelling is no failure to show. Back to what there was before.
            //
            _states[translation.Key] = new PackState(before, Busy: false, Fraction: 0, Error: null);
        } finally {
            // Disposed only after the row state has been replaced in both branches, so no record
            // still refers to it.
            cts.Dispose();
        }

        // Re-reads the installed list so a new download appears in "On this device"; the record
        // just written is not busy, so its Info is refreshed from the store.
        await RefreshInstalledAsync();
    }

    /// <summary>
    /// Does nothing when no download is running, since only DownloadAsync sets Cancel.
    /// </summary>
    private void Cancel(CatalogueTranslation translation) => StateOf(translation).Cancel?.Cancel();

    private async Task DeleteAsync(CatalogueTranslation translation) {
        await Packs.DeleteAsync(translation);
        // Resetting to Empty clears Info, Update and Error, so the row falls back to Download or
        // "Online only".
        _states[translation.Key] = PackState.Empty;
        await RefreshInstalledAsync();
    }

    /// <summary>
    /// Never returns null, so the rendering code can read fields directly.
    /// </summary>
    private PackState StateOf(CatalogueTranslation translation) => _states.GetValueOrDefault(translation.Key) ?? PackState.Empty;

    /// <summary>Size and date words that a row can't get wrong: an 8k file is "8 KB", not "8192".</summary>
    internal static string FormatSize(long bytes) => bytes switch {
        >= 1024 * 1024 => (bytes / (1024d * 1024d)).ToString("0.0", System.Globalization.CultureInfo.CurrentCulture) + " MB",
        >= 1024        => (bytes / 1024d).ToString("0", System.Globalization.CultureInfo.CurrentCulture) + " KB",
        _              => bytes.ToString(System.Globalization.CultureInfo.CurrentCulture) + " B",
    };

    /// <summary>
    /// Case-insensitive lookup; an unknown code is shown as the code itself.
    /// </summary>
    private string LanguageName(string code) => _languages.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase))?.Label ?? code;

    /// <summary>
    /// Book count, size and date for a downloaded version, read off what the store keeps; for
    /// one on offer, the catalogue's own entry.
    /// </summary>
    private string Meta(CatalogueTranslation translation, bool installedList) {
        // Parts joined with " · ". For example, an offered version with one book and no year gives
        // "1 book", and in the installed list the language name comes first.
        List<string> parts = [];

        if (installedList)
            parts.Add(LanguageName(translation.LanguageCode));

        // A held pack's numbers take precedence and return early, so the catalogue's book count
        // and year aren't shown for it.
        if (StateOf(translation).Info is { } pack) {
            parts.Add(pack.Books.Count == 1 ? "1 book" : $"{pack.Books.Count} books");
            parts.Add(FormatSize(pack.Bytes));
            // The install time is converted to local time before formatting as day, short month
            // and year.
            parts.Add("downloaded " + pack.InstalledAt.LocalDateTime.ToString("d MMM yyyy", System.Globalization.CultureInfo.CurrentCulture));
            return string.Join(" · ", parts);
        }

        // Counted against the catalogue's ordered book list.
        int books = translation.BookCodes(_catalogue.BooksOrdered).Count;
        parts.Add(books == 1 ? "1 book" : $"{books} books");

        if (translation.Year is { } year)
            parts.Add(year.ToString(System.Globalization.CultureInfo.InvariantCulture));

        return string.Join(" · ", parts);
    }

    /// <summary>
    /// With 14 matching languages, an empty search and _showAll false, HiddenLanguages is 4, so the
    /// first 10 are shown and the button reads "+ 4".
    /// </summary>
    private IEnumerable<LanguageEntry> ShownLanguages() => HiddenLanguages > 0
        ? _matchingLanguages.Take(CollapsedSize)
        : _matchingLanguages;

    /// <summary>
    /// Sequence numbers are literals, distinct and in source order, so the renderer can pair frames
    /// between renders; a new call needs a new number rather than a reused one.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.subtitle1);
        builder.AddComponentParameter(2, "Color", Color.Primary);
        builder.AddComponentParameter(3, "Class", "mb-2");
        builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Bible versions")));
        builder.CloseComponent();

        // While loading, only the heading and bar are rendered.
        if (_loading) {
            builder.OpenComponent<MudProgressLinear>(5);
            builder.AddComponentParameter(6, "Indeterminate", true);
            builder.AddComponentParameter(7, "Color", Color.Primary);
            builder.AddComponentParameter(8, "Class", "mb-2");
            builder.AddComponentParameter(9, "aria-label", "Loading the list of Bible versions");
            builder.CloseComponent();
            return;
        }

        // With an empty catalogue the page offers only a retry, which runs ReloadAsync again.
        if (_catalogue.Translations.Count == 0) {
            builder.OpenComponent<MudAlert>(10);
            builder.AddComponentParameter(11, "Severity", Severity.Info);
            builder.AddComponentParameter(12, "Dense", true);
            builder.AddComponentParameter(13, "Class", "mb-2");
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment)(b => b.AddContent(0, "No Bible versions are available. Check your connection and try again.")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(15);
            builder.AddComponentParameter(16, "Variant", Variant.Outlined);
            builder.AddComponentParameter(17, "Size", Size.Small);
            builder.AddComponentParameter(18, "Color", Color.Primary);
            builder.AddComponentParameter(19, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Try again")));
            builder.CloseComponent();
            return;
        }

        // On this device
        builder.OpenElement(21, "section");
        builder.AddAttribute(22, "class", "pack-section");
        builder.AddAttribute(23, "aria-label", "On this device");

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "pack-head");

        builder.OpenComponent<MudText>(26);
        builder.AddComponentParameter(27, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(28, "ChildContent", (RenderFragment)(b => b.AddContent(0, "On this device")));
        builder.CloseComponent();

        // The update check button only appears when something is installed.
        if (_installed.Count > 0) {
            builder.OpenComponent<MudButton>(29);
            builder.AddComponentParameter(30, "Size", Size.Small);
            builder.AddComponentParameter(31, "Variant", Variant.Text);
            builder.AddComponentParameter(32, "Color", Color.Primary);
            builder.AddComponentParameter(33, "StartIcon", Icons.Material.Filled.Refresh);
            // Keeps a second check from starting while one runs.
            builder.AddComponentParameter(34, "Disabled", _checking);
            builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CheckAllAsync));
            builder.AddComponentParameter(36, "ChildContent", (RenderFragment)(b => b.AddContent(0, _checking ? "Checking…" : "Check for updates")));
            builder.CloseComponent();
        }

        builder.CloseElement();

        if (_installed.Count == 0) {
            builder.OpenComponent<MudText>(37);
            builder.AddComponentParameter(38, "Typo", Typo.body2);
            builder.AddComponentParameter(39, "Class", "pack-empty");
            builder.AddComponentParameter(40, "ChildContent", (RenderFragment)(b => b.AddContent(0, "No versions downloaded yet. Choose a language below, then download a version to read it offline.")));
            builder.CloseComponent();
        } else {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "pack-list");
            builder.AddAttribute(43, "role", "list");
            // The same row fragment as the version list, told it is in the installed list so its
            // meta line starts with the language.
            foreach (CatalogueTranslation translation in _installed)
                builder.AddContent(44, Row(translation, true));
            builder.CloseElement();
        }

        builder.CloseElement();

        // All versions
        builder.OpenElement(45, "section");
        builder.AddAttribute(46, "class", "pack-section");
        builder.AddAttribute(47, "aria-label", "All versions");

        // Without an open language the heading is a prompt; with one it is a back button and the
        // language's name.
        if (_language is null) {
            builder.OpenComponent<MudText>(48);
            builder.AddComponentParameter(49, "Typo", Typo.subtitle2);
            builder.AddComponentParameter(50, "Class", "mb-2");
            builder.AddComponentParameter(51, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Choose a language")));
            builder.CloseComponent();
        } else {
            // Copied to a local so the lambda below uses the value from this render, not the
            // field, which BackToLanguages sets to null.
            string language = _language;

            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "pack-title-row mb-2");

            builder.OpenComponent<MudIconButton>(54);
            builder.AddComponentParameter(55, "Icon", Icons.Material.Filled.ArrowBack);
            builder.AddComponentParameter(56, "Size", Size.Small);
            builder.AddComponentParameter(57, "aria-label", "Back to languages");
            builder.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToLanguages));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(59);
            builder.AddComponentParameter(60, "Typo", Typo.subtitle2);
            builder.AddComponentParameter(61, "ChildContent", (RenderFragment)(b => b.AddContent(0, LanguageName(language))));
            builder.CloseComponent();

            builder.CloseElement();
        }

        string searchLabel = _language is null ? "Search languages" : "Search versions";

        builder.OpenComponent<MudTextField<string>>(62);
        builder.AddComponentParameter(63, "Value", _search);
        // Immediate with a debounce of 200 milliseconds means the filter runs once typing pauses,
        // not only on blur.
        builder.AddComponentParameter(64, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearchChangedAsync));
        builder.AddComponentParameter(65, "Immediate", true);
        builder.AddComponentParameter(66, "DebounceInterval", 200d);
        builder.AddComponentParameter(67, "Clearable", true);
        builder.AddComponentParameter(68, "Margin", Margin.Dense);
        builder.AddComponentParameter(69, "Variant", Variant.Outlined);
        builder.AddComponentParameter(70, "Placeholder", searchLabel);
        builder.AddComponentParameter(71, "aria-label", searchLabel);
        builder.AddComponentParameter(72, "Adornment", Adornment.Start);
        builder.AddComponentParameter(73, "AdornmentIcon", Icons.Material.Filled.Search);
        builder.AddComponentParameter(74, "Class", "mb-2");
        builder.CloseComponent();

        if (_language is null) {
            builder.OpenElement(75, "div");
            builder.AddAttribute(76, "class", "pack-list");
            builder.AddAttribute(77, "role", "list");

            // Each button's lambda captures its own entry, as a foreach variable is new on each
            // iteration.
            foreach (LanguageEntry entry in ShownLanguages()) {
                builder.OpenElement(78, "button");
                builder.AddAttribute(79, "type", "button");
                builder.AddAttribute(80, "role", "listitem");
                builder.AddAttribute(81, "class", "pack-language");
                builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChooseLanguageAsync(entry.Code)));

                builder.OpenElement(83, "span");
                builder.AddContent(84, entry.Label);
                builder.CloseElement();

                builder.OpenElement(85, "span");
                builder.AddAttribute(86, "class", "pack-count");
                // The entry's count is shown beside its label.
                builder.AddContent(87, entry.Count);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();

            // The two cases exclude each other: when some languages are hidden there are matches,
            // so the no-match text is never shown with the button.
            if (HiddenLanguages > 0) {
                builder.OpenComponent<MudButton>(88);
                builder.AddComponentParameter(89, "Size", Size.Small);
                builder.AddComponentParameter(90, "Variant", Variant.Text);
                builder.AddComponentParameter(91, "StartIcon", Icons.Material.Filled.ExpandCircleDown);
                builder.AddComponentParameter(92, "Class", "mt-1");
                builder.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowAll));
                builder.AddComponentParameter(94, "ChildContent", (RenderFragment)(b => {
                    b.AddContent(0, "+ ");
                    // Read when the fragment renders, so the count follows the current filter.
                    b.AddContent(1, HiddenLanguages);
                }));
                builder.CloseComponent();
            } else if (_matchingLanguages.Count == 0) {
                builder.OpenComponent<MudText>(95);
                builder.AddComponentParameter(96, "Typo", Typo.caption);
                builder.AddComponentParameter(97, "Class", "d-block mt-2");
                builder.AddComponentParameter(98, "ChildContent", (RenderFragment)(b => b.AddContent(0, $"No language matches \"{_search}\".")));
                builder.CloseComponent();
            }
        } else {
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "pack-list");
            builder.AddAttribute(101, "role", "list");
            foreach (CatalogueTranslation translation in _versions)
                builder.AddContent(102, Row(translation, false));
            builder.CloseElement();

            // The list element is still emitted when empty, followed by the message.
            if (_versions.Count == 0) {
                builder.OpenComponent<MudText>(103);
                builder.AddComponentParameter(104, "Typo", Typo.caption);
                builder.AddComponentParameter(105, "Class", "d-block mt-2");
                builder.AddComponentParameter(106, "ChildContent", (RenderFragment)(b => b.AddContent(0, $"No version matches \"{_search}\".")));
                builder.CloseComponent();
            }
        }

        builder.CloseElement();
    }

    /// <summary>One row of the version list. Pulled out because the installed rows use it too.</summary>
    private RenderFragment Row(CatalogueTranslation translation, bool installedList) => builder => {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pack-row");
        builder.AddAttribute(2, "role", "listitem");
        // The key, with an "i" or "v" prefix by list, keeps each row's elements tied to its
        // version as lists are filtered or reordered.
        builder.SetKey((installedList ? "i" : "v") + ":" + translation.Key);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "pack-name");

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "pack-title");
        builder.AddContent(7, CatalogueLanguages.VersionLabel(translation));
        builder.CloseElement();

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "pack-meta");
        builder.AddContent(10, Meta(translation, installedList));
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pack-status");
        builder.AddAttribute(13, "role", "status");
        // Update null means the version was never checked, so neither message shows;
        // UpdateAvailable has no text here and shows up on the button label.
        if (!StateOf(translation).Busy && StateOf(translation).Update is PackUpdateStatus.UpToDate) {
            builder.AddMarkupContent(14, "<span class=\"pack-meta\">Up to date</span>");
        }
        if (!StateOf(translation).Busy && StateOf(translation).Update is PackUpdateStatus.Unknown) {
            builder.AddMarkupContent(15, "<span class=\"pack-meta\">Could not check for an update. Check your connection, or press Update to download it again.</span>");
        }
        // Shown alongside any other status. A new download starts with Error null, so it clears
        // when the user retries.
        if (StateOf(translation).Error is { } error) {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "pack-error");
            builder.AddContent(18, error);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "pack-action");

        // One action by precedence: a running download, then a held pack, then a version that
        // needs a connection, then Download. Checking Info first means a held pack always offers
        // Delete.
        if (StateOf(translation).Busy) {
            builder.OpenComponent<MudProgressLinear>(21);
            // Fraction is scaled to a percentage, so 0.25 draws a bar at 25.
            builder.AddComponentParameter(22, "Value", StateOf(translation).Fraction * 100);
            builder.AddComponentParameter(23, "Color", Color.Primary);
            builder.AddComponentParameter(24, "Class", "pack-bar");
            builder.AddComponentParameter(25, "aria-label", "Downloading " + translation.Name.English);
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(26);
            builder.AddComponentParameter(27, "Size", Size.Small);
            builder.AddComponentParameter(28, "Variant", Variant.Text);
            builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Cancel(translation)));
            builder.AddComponentParameter(30, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Cancel")));
            builder.CloseComponent();
        } else if (StateOf(translation).Info is not null) {
            // Update reruns DownloadAsync. A version found up to date, or never checked, shows
            // only Delete.
            if (StateOf(translation).Update is PackUpdateStatus.Unknown or PackUpdateStatus.UpdateAvailable) {
                builder.OpenComponent<MudButton>(31);
                builder.AddComponentParameter(32, "Size", Size.Small);
                builder.AddComponentParameter(33, "Variant", Variant.Filled);
                builder.AddComponentParameter(34, "Color", Color.Primary);
                builder.AddComponentParameter(35, "StartIcon", Icons.Material.Filled.Update);
                builder.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadAsync(translation)));
                builder.AddComponentParameter(37, "ChildContent", (RenderFragment)(b => b.AddContent(0, StateOf(translation).Update is PackUpdateStatus.UpdateAvailable ? "Update available" : "Update")));
                builder.CloseComponent();
            }

            builder.OpenComponent<MudButton>(38);
            builder.AddComponentParameter(39, "Size", Size.Small);
            builder.AddComponentParameter(40, "Variant", Variant.Outlined);
            builder.AddComponentParameter(41, "Color", Color.Error);
            builder.AddComponentParameter(42, "StartIcon", Icons.Material.Filled.DeleteOutline);
            builder.AddComponentParameter(43, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAsync(translation)));
            builder.AddComponentParameter(44, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Delete")));
            builder.CloseComponent();
        } else if (translation.RequiresConnection) {
            builder.OpenComponent<MudChip<string>>(45);
            builder.AddComponentParameter(46, "Size", Size.Small);
            builder.AddComponentParameter(47, "Variant", Variant.Outlined);
            builder.AddComponentParameter(48, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Online only")));
            builder.CloseComponent();
        } else {
            builder.OpenComponent<MudButton>(49);
            builder.AddComponentParameter(50, "Size", Size.Small);
            builder.AddComponentParameter(51, "Variant", Variant.Outlined);
            builder.AddComponentParameter(52, "Color", Color.Primary);
            builder.AddComponentParameter(53, "StartIcon", Icons.Material.Filled.Download);
            builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadAsync(translation)));
            builder.AddComponentParameter(55, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Download")));
            builder.CloseComponent();
        }

        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>What a row shows for one version: its pack, a running download, the last failure and update status.</summary>
    private sealed record PackState(PackInfo? Info, bool Busy, double Fraction, string? Error) {
        /// <summary>
        /// Set only by DownloadAsync; every other record leaves it null, which turns Cancel into a
        /// no-op.
        /// </summary>
        public CancellationTokenSource? Cancel { get; init; }

        /// <summary>
        /// Null until a check answers. `with` copies in RefreshInstalledAsync and CheckAllAsync
        /// keep it; new records in DownloadAsync and DeleteAsync drop it.
        /// </summary>
        public PackUpdateStatus? Update { get; init; }

        /// <summary>
        /// One shared instance serves as the empty record; updates go through `with`, which makes a
        /// new record instead of changing this one.
        /// </summary>
        public static PackState Empty { get; } = new(null, false, 0, null);
    }
}
