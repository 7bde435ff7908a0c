/*
 * Renders the settings screen by hand as a Blazor render tree, with a hub list of catalogue
 * entries and a detail pane for the section named in the route. OnParametersSet resolves the
 * route's Section to _current, and BuildRenderTree always emits both the hub and the detail pane,
 * using a CSS class on the shell to tell the layout which to show. The hub filters entries by the
 * search text and shows quick dark-mode and text-size controls only on the bare hub. The page
 * subscribes to the layout service's MajorUpdateOccurred event on init and unsubscribes on
 * dispose, re-rendering through InvokeAsync so that changes made elsewhere refresh the summaries.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Synevan.Bible.App.UI.Components.Settings;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.App.UI.Pages.Settings
{
    /// <summary>
    /// With "/settings" the Section parameter stays null, so no entry is selected and only the hub
    /// is shown. "/settings/{Section}" binds the second path segment to Section.
    /// </summary>
    [Layout(typeof(Shared.Layouts.MainLayout))]
    [Route("/settings")]
    [Route("/settings/{Section}")]
    public class SettingsPage : ComponentBase, IDisposable
    {
        /// <summary>
        /// Added as a bare attribute to every element this class builds itself, so that the
        /// component's scoped stylesheet rules match them. Child components such as MudText and
        /// MudPaper do not receive it.
        /// </summary>
        private const string CssScope = "b-r5upzfl2yk";

        [Parameter]
        public string Section { get; set; }
        [Inject] private ILayoutService LayoutService { get; set; }

        /// <summary>
        /// The selected entry. It is null when there is no Section, when no entry has that key, or
        /// when the matching entry is not Available.
        /// </summary>
        private SettingsEntry _current;
        /// <summary>
        /// The raw search text. It is updated on every keystroke because the field is Immediate.
        /// </summary>
        private string _search;

        /// <summary>
        /// Whitespace-only text counts as not searching, so the quick settings stay visible and
        /// every entry matches.
        /// </summary>
        private bool Searching => !string.IsNullOrWhiteSpace(_search);

        /// <summary>
        /// The unsubscribe in Dispose(bool) drops the service's reference to OnLayoutChanged, which
        /// keeps later events from re-rendering a disposed page.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                LayoutService.MajorUpdateOccurred -= OnLayoutChanged;
            }
        }

        /// <summary>
        /// Subscribes once per component instance. OnLayoutChanged calls StateHasChanged through
        /// InvokeAsync, so the render runs on the renderer's dispatcher even if the service raises
        /// the event from another thread.
        /// </summary>
        protected override void OnInitialized()
        {
            LayoutService.MajorUpdateOccurred += OnLayoutChanged;
        }

        /// <summary>
        /// Runs on every parameter change, including navigation between sections. For example,
        /// "/settings/reading" selects the first Available entry with key "reading" across all
        /// groups in catalogue order. The key comparison is case-sensitive, and an unavailable
        /// match gives the same hub-only result as an unknown key.
        /// </summary>
        protected override void OnParametersSet()
        {
            _current = SettingsCatalogue.Groups
                .SelectMany(g => g.Entries)
                .FirstOrDefault(e => e.Available && e.Key == Section);
        }

        /// <summary>
        /// Any other style value, including null, falls back to "Line by line".
        /// </summary>
        private static string StyleName(string style) => style switch
        {
            "reading" => "Reading",
            "study" => "Study",
            _ => "Line by line"
        };

        // ---------- Search & summaries ----------
        private bool Matches(SettingsEntry entry) =>
            !Searching || entry.Title.Contains(_search.Trim(), StringComparison.OrdinalIgnoreCase)
                       || entry.Description.Contains(_search.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Builds the secondary line under an available entry from live settings. For example, size
        /// 18, style "study" and mode "paged" give "&lt;font label&gt; · 18 px · Study · Pages".
        /// Keys without a case fall back to the entry's Description, so search matches on that text
        /// but never on the computed summaries.
        /// </summary>
        private string Summary(SettingsEntry entry)
        {
            var s = LayoutService.Settings;

            return entry.Key switch
            {
                "reading" => $"{AppFonts.FindReader(s.ReaderFont).Label} · {s.ReaderFontSize} px · {StyleName(s.ReaderStyle)} · {s.ReaderMode switch {
                    "paged" => "Pages",
                    "chapter" => "Chapter",
                    _ => "Scroll"
                }}",
                "appearance" => $"{(s.IsDarkMode ? "Dark" : "Light")} mode · {AppFonts.FindUi(s.UiFont).Label}",
                "about" => AppVersion.Display,
                _ => entry.Description
            };
        }

        // ---------- Event handlers ----------
        private void OnLayoutChanged(object sender, MajorUpdateEventArgs e) => InvokeAsync(StateHasChanged);

        // ---------- Rendering ----------
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The browser title becomes "Reading · Settings" when that section is selected,
            // otherwise just "Settings".
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
                title.AddContent(2, _current == null ? "Settings" : _current.Title + " · Settings")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            // "hub-only" versus "has-section" is the only thing telling the stylesheet which pane
            // to show, since both panes are always rendered.
            builder.AddAttribute(4, "class", "settings-shell " + (_current == null ? "hub-only" : "has-section"));
            builder.AddAttribute(5, CssScope);

            // Each helper gets its own region, so its sequence numbers restart at 0 without
            // colliding with the ones used here.
            builder.OpenRegion(6);
            BuildHub(builder);
            builder.CloseRegion();

            builder.OpenRegion(7);
            BuildDetail(builder);
            builder.CloseRegion();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds the nav pane in order: a header with the title and search box, then the quick
        /// settings when applicable, one section per group that has matches, and a hint when
        /// nothing matched.
        /// </summary>
        private void BuildHub(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "nav");
            builder.AddAttribute(1, "class", "settings-hub");
            builder.AddAttribute(2, "aria-label", "Settings");
            builder.AddAttribute(3, CssScope);

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "settings-top");
            builder.AddAttribute(6, CssScope);

            builder.OpenComponent<MudText>(7);
            builder.AddComponentParameter(8, "Typo", Typo.h5);
            builder.AddComponentParameter(9, "HtmlTag", "h1");
            builder.AddComponentParameter(10, "Class", "settings-title");
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(title => title.AddContent(12, "Settings")));
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(13);
            builder.AddComponentParameter(14, "Immediate", true);
            builder.AddComponentParameter(15, "Placeholder", "Search settings");
            builder.AddComponentParameter(16, "Variant", Variant.Outlined);
            builder.AddComponentParameter(17, "Margin", Margin.Dense);
            builder.AddComponentParameter(18, "Adornment", Adornment.Start);
            builder.AddComponentParameter(19, "AdornmentIcon", Icons.Material.Filled.Search);
            builder.AddComponentParameter(20, "Clearable", true);
            builder.AddComponentParameter(21, "Class", "settings-search");
            builder.AddComponentParameter(22, "aria-label", "Search settings");
            builder.AddComponentParameter(23, "Value", _search);
            // Only stores the text. Because the callback is created with this component as
            // receiver, Blazor re-renders afterwards and the filtered list updates.
            builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _search = value; }));
            builder.CloseComponent();

            builder.CloseElement();

            // Quick controls appear only on the bare hub. They are hidden while a section is open
            // or a search is active.
            if (_current == null && !Searching)
            {
                builder.OpenRegion(25);
                BuildQuickSettings(builder);
                builder.CloseRegion();
            }

            // Counts matched entries across all groups to decide whether to show the no-match
            // hint.
            var shown = 0;
            foreach (var group in SettingsCatalogue.Groups)
            {
                // Matches checks the trimmed search text against Title and Description, ignoring
                // case. It does not check Available, so entries marked Soon can still appear in
                // the results. Groups with no matches are skipped entirely, heading included.
                var entries = group.Entries.Where(Matches).ToList();
                if (entries.Count == 0)
                    continue;

                shown += entries.Count;

                builder.OpenElement(26, "section");
                builder.AddAttribute(27, "class", "settings-group");
                builder.AddAttribute(28, "aria-label", group.Title);
                builder.AddAttribute(29, CssScope);

                builder.OpenComponent<MudText>(30);
                builder.AddComponentParameter(31, "Typo", Typo.subtitle1);
                builder.AddComponentParameter(32, "Color", Color.Primary);
                builder.AddComponentParameter(33, "Class", "settings-group-title");
                builder.AddAttribute(34, "ChildContent", (RenderFragment)(title => title.AddContent(35, group.Title)));
                builder.CloseComponent();

                builder.OpenComponent<MudPaper>(36);
                builder.AddComponentParameter(37, "Elevation", 0);
                builder.AddComponentParameter(38, "Outlined", true);
                builder.AddComponentParameter(39, "Class", "settings-card");
                builder.AddAttribute(40, "ChildContent", (RenderFragment)(card =>
                {
                    // Each entry gets its own region so BuildEntry's numbering is isolated from
                    // this lambda's.
                    foreach (var entry in entries)
                    {
                        card.OpenRegion(0);
                        BuildEntry(card, entry);
                        card.CloseRegion();
                    }
                }));
                builder.CloseComponent();

                builder.CloseElement();
            }

            // While searching, this triggers when no entry in any group matches. The hint echoes
            // the untrimmed search text.
            if (shown == 0)
            {
                builder.OpenComponent<MudText>(41);
                builder.AddComponentParameter(42, "Typo", Typo.body2);
                builder.AddComponentParameter(43, "Class", "settings-hint");
                builder.AddAttribute(44, "ChildContent", (RenderFragment)(hint =>
                {
                    hint.AddContent(45, "No settings match \"");
                    hint.AddContent(46, _search);
                    hint.AddContent(47, "\".");
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// fontSize is read once for the label and the Disabled flags. The click handlers re-read
        /// the current size, so each click steps from the latest value, for example 16 to 15 on
        /// "Smaller text". The bounds are applied here only through the Disabled flags computed at
        /// render time.
        /// </summary>
        private void BuildQuickSettings(RenderTreeBuilder builder)
        {
            var fontSize = LayoutService.Settings.ReaderFontSize;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "set-card settings-quick");
            builder.AddAttribute(2, "aria-label", "Quick settings");
            builder.AddAttribute(3, CssScope);

            builder.OpenComponent<MudSwitch<bool>>(4);
            builder.AddComponentParameter(5, "Value", LayoutService.Settings.IsDarkMode);
            // Dark mode is written through Settings.SetDarkMode, while text size goes through
            // LayoutService.SetReaderFontSize. Both callbacks target this component, so it
            // re-renders after either change.
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => { LayoutService.Settings.SetDarkMode(v); }));
            builder.AddComponentParameter(7, "Color", Color.Primary);
            builder.AddComponentParameter(8, "Label", "Dark mode");
            builder.CloseComponent();

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "settings-quick-size");
            builder.AddAttribute(11, CssScope);

            builder.OpenComponent<MudText>(12);
            builder.AddComponentParameter(13, "Typo", Typo.body2);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(label => label.AddContent(15, "Text size")));
            builder.CloseComponent();

            builder.OpenComponent<MudIconButton>(16);
            builder.AddComponentParameter(17, "Icon", Icons.Material.Filled.Remove);
            builder.AddComponentParameter(18, "Size", Size.Small);
            builder.AddComponentParameter(19, "aria-label", "Smaller text");
            builder.AddComponentParameter(20, "Disabled", fontSize <= AppFonts.MinReaderSize);
            builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                LayoutService.SetReaderFontSize(LayoutService.Settings.ReaderFontSize - 1);
            }));
            builder.CloseComponent();

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "settings-quick-value");
            // A polite live region, so screen readers announce the new size after a click.
            builder.AddAttribute(24, "aria-live", "polite");
            builder.AddAttribute(25, CssScope);
            builder.AddContent(26, fontSize);
            builder.AddContent(27, " px");
            builder.CloseElement();

            builder.OpenComponent<MudIconButton>(28);
            builder.AddComponentParameter(29, "Icon", Icons.Material.Filled.Add);
            builder.AddComponentParameter(30, "Size", Size.Small);
            builder.AddComponentParameter(31, "aria-label", "Larger text");
            builder.AddComponentParameter(32, "Disabled", fontSize >= AppFonts.MaxReaderSize);
            builder.AddComponentParameter(33, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                LayoutService.SetReaderFontSize(LayoutService.Settings.ReaderFontSize + 1);
            }));
            builder.CloseComponent();

            // Closes the size row first, then the quick-settings card opened at sequence 0.
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Available entries become NavLinks to "settings/{key}", a relative href resolved against
        /// the app base. Unavailable ones become a disabled div with a "Soon" chip and no summary.
        /// The two branches use distinct sequence numbers, so the diff treats an entry that changes
        /// availability as new content.
        /// </summary>
        private void BuildEntry(RenderTreeBuilder builder, SettingsEntry entry)
        {
            if (entry.Available)
            {
                builder.OpenComponent<NavLink>(0);
                builder.AddComponentParameter(1, "class", "settings-row");
                builder.AddComponentParameter(2, "href", "settings/" + entry.Key);
                builder.AddAttribute(3, "ChildContent", (RenderFragment)(row =>
                {
                    // The icon helper wraps itself in region 100, so its numbers do not clash with
                    // this lambda's 0 to 13.
                    BuildEntryIcon(row, entry);

                    row.OpenElement(0, "span");
                    row.AddAttribute(1, "class", "settings-row-text");
                    row.AddAttribute(2, CssScope);
                    row.OpenElement(3, "span");
                    row.AddAttribute(4, "class", "settings-row-title");
                    row.AddAttribute(5, CssScope);
                    row.AddContent(6, entry.Title);
                    row.CloseElement();
                    row.OpenElement(7, "span");
                    row.AddAttribute(8, "class", "settings-row-sub");
                    row.AddAttribute(9, CssScope);
                    row.AddContent(10, Summary(entry));
                    row.CloseElement();
                    row.CloseElement();

                    row.OpenComponent<MudIcon>(11);
                    row.AddComponentParameter(12, "Icon", Icons.Material.Filled.ChevronRight);
                    row.AddComponentParameter(13, "Size", Size.Small);
                    row.CloseComponent();
                }));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "settings-row settings-row-soon");
                builder.AddAttribute(6, "aria-disabled", "true");
                builder.AddAttribute(7, CssScope);

                BuildEntryIcon(builder, entry);

                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "settings-row-text");
                builder.AddAttribute(10, CssScope);
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "settings-row-title");
                builder.AddAttribute(13, CssScope);
                builder.AddContent(14, entry.Title);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenComponent<MudChip<string>>(15);
                builder.AddComponentParameter(16, "Size", Size.Small);
                builder.AddComponentParameter(17, "Variant", Variant.Outlined);
                builder.AddAttribute(18, "ChildContent", (RenderFragment)(chip => chip.AddContent(19, "Soon")));
                builder.CloseComponent();

                builder.CloseElement();
            }
        }

        /// <summary>
        /// Shared by both row variants. The enclosing region lets the inner numbers 0 to 5 repeat
        /// freely inside either caller.
        /// </summary>
        private static void BuildEntryIcon(RenderTreeBuilder builder, SettingsEntry entry)
        {
            builder.OpenRegion(100);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "settings-row-icon");
            builder.AddAttribute(2, CssScope);
            builder.OpenComponent<MudIcon>(3);
            builder.AddComponentParameter(4, "Icon", entry.Icon);
            builder.AddComponentParameter(5, "Size", Size.Small);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The section is emitted even with nothing selected, so the shell's two-pane structure
        /// stays stable. In that case it is empty and labelled "Settings".
        /// </summary>
        private void BuildDetail(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "settings-detail");
            builder.AddAttribute(2, "aria-label", _current?.Title ?? "Settings");
            builder.AddAttribute(3, CssScope);

            if (_current != null)
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "settings-detail-head");
                builder.AddAttribute(6, CssScope);

                builder.OpenComponent<MudIconButton>(7);
                builder.AddComponentParameter(8, "Icon", Icons.Material.Filled.ArrowBack);
                // The relative link "settings" returns to the hub route, where Section is null and
                // the detail pane empties.
                builder.AddComponentParameter(9, "Href", "settings");
                builder.AddComponentParameter(10, "Class", "settings-back");
                builder.AddComponentParameter(11, "aria-label", "Back to settings");
                builder.CloseComponent();

                builder.OpenComponent<MudText>(12);
                builder.AddComponentParameter(13, "Typo", Typo.h6);
                builder.AddComponentParameter(14, "HtmlTag", "h2");
                builder.AddAttribute(15, "ChildContent", (RenderFragment)(title => title.AddContent(16, _current.Title)));
                builder.CloseComponent();

                builder.CloseElement();

                // Chooses the editor component by key. An available key with no case here renders
                // only the header and back button.
                switch (_current.Key)
                {
                    // Only this case adds a "set-card" wrapper in this method. The other editors
                    // are placed directly in the section.
                    case "versions":
                        builder.OpenElement(17, "div");
                        builder.AddAttribute(18, "class", "set-card");
                        builder.AddAttribute(19, CssScope);
                        builder.OpenComponent<BiblePacks>(20);
                        builder.CloseComponent();
                        builder.CloseElement();
                        break;
                    case "reading":
                        builder.OpenComponent<ReadingSettings>(21);
                        builder.CloseComponent();
                        break;
                    case "appearance":
                        builder.OpenComponent<AppearanceSettings>(22);
                        builder.CloseComponent();
                        break;
                    case "data":
                        builder.OpenComponent<StorageSettings>(23);
                        builder.CloseComponent();
                        break;
                    case "about":
                        builder.OpenComponent<AboutSettings>(24);
                        builder.CloseComponent();
                        break;
                }
            }

            // Closes the detail section opened at sequence 0, whether or not a section was
            // selected.
            builder.CloseElement();
        }
    }
}
