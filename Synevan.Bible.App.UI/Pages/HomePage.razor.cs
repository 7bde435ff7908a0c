/*
 * Builds the home page by hand as a render tree, made of a resume or start card, today's verse, a
 * Recent row, a Stories row and a Selected readings row. OnInitializedAsync loads the reading
 * history first and renders. It then starts the artwork, daily-verse and story requests together,
 * storing each result in its own field and re-rendering as each one lands. BuildRenderTree draws
 * each part only once its field is non-null, so parts appear in whatever order their data arrives.
 * PaintingFor and TodayBackdrop take images from the artwork index and return nothing when the
 * layout's ShowImages setting is off. The static card and view-all builders are shared with the
 * history and stories pages so their cards match these rows.
 */
using System.Globalization;
using Synevan.Bible.App.UI.Shared.Layouts;
using Synevan.Bible.DataObjects.Artwork;
using Synevan.Bible.DataObjects.Menus;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.DataObjects.Stories;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.App.UI.Components.Home;
using Synevan.Bible.App.UI.Components.Providers;

namespace Synevan.Bible.App.UI.Pages
{
    [Layout(typeof(MainLayout))]
    [Route("/")]
    public class HomePage : ServiceProviderBase<HomePage, IBibleService>
    {
        /// <summary>
        /// One place the home puts someone forward: the passage to move to, why, and the
        /// passage itself. An imageless entry falls back to a plain card.
        /// </summary>
        private sealed record SelectedReading(string Title, string Summary, string Book, int Chapter, int? Verse)
        {
            /// <summary>
            /// A null Verse becomes an empty array, so the link code names the chapter only.
            /// Matthew 14:22 passes [22], while Jonah 1 passes no verse.
            /// </summary>
            public string Href => $"bible?ref={VerseReference.ToLinkCode(Book, Chapter, Verse is { } v ? [v] : [])}";
        }

        /// <summary>
        /// A handful of places to begin, each shown with a painting from its own passage
        /// where the artwork catalogue has one.
        /// </summary>
        private static readonly SelectedReading[] SelectedReadings =
        [
            new("Jonah 1", "Jonah flees from the Lord", "JON", 1, null),
            new("Luke 23", "The crucifixion", "LUK", 23, null),
            new("Matthew 14:22", "Jesus walks on the water", "MAT", 14, 22),
            new("Exodus 20:1", "The Ten Commandments", "EXO", 20, 1),
        ];

        /// <summary>
        /// Enough to scroll, not so many that the page becomes a list to get through.
        /// </summary>
        private const int RecentCount = 10;
        /// <summary>
        /// The Stories row takes at most this many stories, however many the service returns.
        /// </summary>
        private const int StoryCount = 6;

        /// <summary>
        /// Used only to decide whether the Stories row gets a "View all" link. With 5 stories, all
        /// 5 fit under StoryCount, yet the link still shows because 5 is greater than 4.
        /// </summary>
        private const int WideRowCount = 4;

        /// <summary>
        /// The flat colour behind a story's picture while it loads.
        /// </summary>
        private const string FlatBehindPicture = "var(--mud-palette-lines-default)";

        /// <summary>
        /// A hand-built tree gets no automatic scoped-CSS attribute, so every element and every raw
        /// markup string below adds this one itself. Without it, the page's isolated styles would
        /// not match.
        /// </summary>
        private const string Scope = "b-fiat8jkl8j";

        /// <summary>
        /// Held as a constant so the today card's arrow and its icon name stay in one place.
        /// </summary>
        private const string ArrowForwardIcon = Icons.Material.Outlined.ArrowForward;

        /// <summary>
        /// Cascaded under the name "State". OnInitialized uses it to set which app bars show.
        /// </summary>
        [CascadingParameter(Name = "State")] public required MenuState State { get; set; }

        /// <summary>
        /// The four services are set by injection before initialization, so null! only covers the
        /// time before that.
        /// </summary>
        [Inject] private IReadingHistoryStore History { get; set; } = null!;
        [Inject] private IDailyVerseService Daily { get; set; } = null!;
        [Inject] private IStoryService Stories { get; set; } = null!;
        [Inject] private IArtworkService Artwork { get; set; } = null!;

        /// <summary>
        /// True until the artwork catalogue comes back, once, for the whole home. The
        /// selected readings wait for it rather than appearing plain first.
        /// </summary>
        private bool ArtworkPending => _artwork is null;

        /// <summary>
        /// Each of these fields stays null until its request returns, and null means "not loaded
        /// yet". While _history is null, the whole lead block is left out.
        /// </summary>
        private IReadOnlyList<ReadingHistoryEntry>? _history;
        private DailyVerse? _daily;
        private IReadOnlyList<Story>? _stories;
        private ArtworkIndex? _artwork;

        /// <summary>
        /// Sequence numbers are fixed literals and differ between branches (resume uses 11–18,
        /// start uses 19–25), so the diff can tell which card was rendered last time.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Synevan | Home")));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "home");
            builder.AddAttribute(6, Scope);
            builder.AddMarkupContent(7, $"<h1 class=\"sr-only\" {Scope}>Home</h1>");

            // The lead block waits only for the history. The today card is added inside it once
            // _daily arrives, through later re-renders.
            if (_history is not null)
            {
                builder.OpenElement(8, "div");
                // The extra class lets the lead area lay out for two cards once today's verse is
                // present.
                builder.AddAttribute(9, "class", _daily is null ? "home-lead" : "home-lead has-today");
                builder.AddAttribute(10, Scope);

                if (_history.Count > 0)
                {
                    // The first entry is the one offered to continue. The Recent row below skips
                    // it so it is not shown twice.
                    var last = _history[0];
                    builder.OpenComponent<HomeResume>(11);
                    builder.AddComponentParameter(12, "Title", last.Title);
                    builder.AddComponentParameter(13, "Detail", PlaceDetail(last));
                    builder.AddComponentParameter(14, "Label", "Continue reading " + last.Title);
                    builder.AddComponentParameter(15, "Href", last.Href);
                    builder.AddComponentParameter(16, "Progress", last.Progress);
                    // While the artwork is still loading, Image is null and Pending is true, so
                    // HomeResume can tell "no painting" apart from "not loaded yet".
                    builder.AddComponentParameter(17, "Image", PaintingFor(last.Book, last.Chapter, last.Verse));
                    builder.AddComponentParameter(18, "Pending", ArtworkPending);
                    builder.CloseComponent();
                }
                else
                {
                    // With an empty history, a fixed John 1 card takes the resume card's place,
                    // with its own hard-coded link and painting lookup.
                    builder.OpenComponent<HomeResume>(19);
                    builder.AddComponentParameter(20, "Title", "John 1");
                    builder.AddComponentParameter(21, "Detail", "Start reading: “In the beginning was the Word”");
                    builder.AddComponentParameter(22, "Label", "Start reading John 1");
                    builder.AddComponentParameter(23, "Href", "bible?ref=JHN.1");
                    builder.AddComponentParameter(24, "Image", PaintingFor("JHN", 1, 1));
                    builder.AddComponentParameter(25, "Pending", ArtworkPending);
                    builder.CloseComponent();
                }

                if (_daily is not null)
                {
                    builder.OpenElement(26, "section");
                    builder.AddAttribute(27, "class", "home-today");
                    builder.AddAttribute(28, "aria-labelledby", "home-today-title");
                    builder.AddAttribute(29, Scope);
                    builder.AddMarkupContent(30, $"<h2 id=\"home-today-title\" class=\"home-today-title\" {Scope}>Today</h2>");

                    // Null when images are off or the artwork index has not arrived. The class
                    // then drops has-image and no img element is written.
                    var backdrop = TodayBackdrop(_daily.Passage);
                    builder.OpenElement(31, "a");
                    builder.AddAttribute(32, "class", backdrop is null ? "home-today-verse" : "home-today-verse has-image");
                    builder.AddAttribute(33, "href", _daily.Href);
                    builder.AddAttribute(34, Scope);

                    if (backdrop is not null)
                    {
                        builder.OpenElement(35, "img");
                        builder.AddAttribute(36, "class", "home-today-img");
                        builder.AddAttribute(37, "src", backdrop.Thumb);
                        // The browser picks the 480-wide thumbnail or the 1280-wide source
                        // according to the sizes hint on the next line.
                        builder.AddAttribute(38, "srcset", $"{backdrop.Thumb} 480w, {backdrop.Src} 1280w");
                        builder.AddAttribute(39, "sizes", "(min-width: 960px) 40vw, 100vw");
                        // The attribute is added with no value, so the img carries a bare alt. The
                        // picture is a backdrop, and the verse text carries the meaning.
                        builder.AddAttribute(40, "alt");
                        builder.AddAttribute(41, "decoding", "async");
                        builder.AddAttribute(42, "crossorigin", "anonymous");
                        // The painting's colour fills the space until the image itself decodes.
                        builder.AddAttribute(43, "style", "background-color:" + backdrop.Colour);
                        builder.AddAttribute(44, Scope);
                        builder.CloseElement();
                    }

                    builder.AddMarkupContent(45, $"<span class=\"home-today-quote\" aria-hidden=\"true\" {Scope}>“</span>");

                    // A daily verse can come back without its text. The card then asks the reader
                    // to open it, and still links to _daily.Href.
                    if (!string.IsNullOrEmpty(_daily.Text))
                    {
                        builder.OpenElement(46, "span");
                        builder.AddAttribute(47, "class", "home-today-text");
                        builder.AddAttribute(48, Scope);
                        builder.AddContent(49, _daily.Text);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddMarkupContent(50, $"<span class=\"home-today-text is-missing\" {Scope}>Open today’s verse to read it.</span>");
                    }

                    builder.OpenElement(51, "span");
                    builder.AddAttribute(52, "class", "home-today-foot");
                    builder.AddAttribute(53, Scope);

                    builder.OpenElement(54, "span");
                    builder.AddAttribute(55, "class", "home-today-ref");
                    builder.AddAttribute(56, Scope);
                    builder.AddContent(57, _daily.Reference);
                    // A fixed separator, so it goes in as markup while the reference and version
                    // are added as escaped content.
                    builder.AddMarkupContent(58, " · ");
                    builder.AddContent(59, _daily.Version);
                    builder.CloseElement();

                    builder.OpenComponent<MudIcon>(61);
                    builder.AddComponentParameter(62, "Icon", ArrowForwardIcon);
                    builder.AddComponentParameter(63, "Size", Size.Small);
                    builder.AddComponentParameter(64, "Class", "home-today-arrow");
                    builder.CloseComponent();

                    // These close, in order, the foot span, the anchor and the section.
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Closes the lead div opened for the resume and today cards.
                builder.CloseElement();
            }

            // More than one entry is needed because entry 0 is already on the resume card. With 12
            // entries, Skip(1).Take(10) shows entries 2 to 11.
            if (_history is { Count: > 1 })
            {
                builder.OpenComponent<HomeSection>(65);
                builder.AddComponentParameter(66, "Title", "Recent");
                builder.AddComponentParameter(67, "ViewAllHref", "history");
                // The cards are built inside HomeSection's ChildContent fragment, so their
                // sequence numbers belong to that fragment's own builder.
                builder.AddAttribute(68, "ChildContent", (RenderFragment)(row =>
                {
                    foreach (var entry in _history.Skip(1).Take(RecentCount))
                    {
                        BuildHistoryCard(row, entry);
                    }
                }));
                builder.CloseComponent();
            }

            if (_stories is { Count: > 0 })
            {
                builder.OpenComponent<HomeSection>(75);
                builder.AddComponentParameter(76, "Title", "Stories");
                // A null href tells HomeSection to show no "View all" link.
                builder.AddComponentParameter(77, "ViewAllHref", _stories.Count > WideRowCount ? "stories" : null);
                builder.AddAttribute(78, "ChildContent", (RenderFragment)(row =>
                {
                    foreach (var story in _stories.Take(StoryCount))
                    {
                        // ShowImages is read on each render, so a change to the setting shows on
                        // the next render.
                        BuildStoryCard(row, story, LayoutService.Settings.ShowImages);
                    }
                }));
                builder.CloseComponent();
            }

            // The selected readings appear only once the artwork has loaded, so they never flash
            // plain before switching to paintings.
            if (!ArtworkPending)
            {
                builder.OpenComponent<HomeSection>(91);
                builder.AddComponentParameter(92, "Title", "Selected readings");
                builder.AddAttribute(93, "ChildContent", (RenderFragment)(row =>
                {
                    foreach (var reading in SelectedReadings)
                    {
                        var painting = PaintingFor(reading.Book, reading.Chapter, reading.Verse);
                        // There is no painting when images are off or when the catalogue has none
                        // for the passage. That reading then gets a plain card and the others keep
                        // theirs.
                        if (painting is null)
                        {
                            row.OpenComponent<HomeCard>(94);
                            row.AddComponentParameter(95, "ShowImage", false);
                            row.AddComponentParameter(96, "Title", reading.Title);
                            row.AddComponentParameter(97, "Subtitle", reading.Summary);
                            row.AddComponentParameter(98, "Href", reading.Href);
                            row.CloseComponent();
                        }
                        else
                        {
                            row.OpenComponent<HomeCard>(99);
                            row.AddComponentParameter(100, "Title", reading.Title);
                            row.AddComponentParameter(101, "Subtitle", reading.Summary);
                            row.AddComponentParameter(102, "Href", reading.Href);
                            row.AddComponentParameter(103, "ImageUrl", painting.Thumb);
                            // Both gradient ends use the painting's one colour, so the space
                            // behind the image is flat.
                            row.AddComponentParameter(104, "From", painting.Colour);
                            row.AddComponentParameter(105, "To", painting.Colour);
                            row.CloseComponent();
                        }
                    }
                }));
                builder.CloseComponent();
            }

            // Closes the outer home div opened at sequence 4.
            builder.CloseElement();
        }

        /// <summary>
        /// The page behind a row's "View all" (<see cref="HistoryPage"/>, <see cref="StoriesPage"/>):
        /// its title, then its cards in rows that wrap, once they have loaded.
        /// </summary>
        internal static void BuildViewAll(RenderTreeBuilder builder, string title, RenderFragment? cards)
        {
            // This runs in the calling page's builder, so its sequence numbers start again at 0.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(text => text.AddContent(2, "Synevan | " + title)));
            builder.CloseComponent();

            builder.OpenComponent<MudText>(3);
            builder.AddComponentParameter(4, "Typo", Typo.h5);
            builder.AddComponentParameter(5, "HtmlTag", "h1");
            builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, title)));
            builder.CloseComponent();

            // A null fragment means the list has not loaded, so only the title is drawn.
            if (cards is not null)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "home-list");
                builder.AddContent(10, cards);
                builder.CloseElement();
            }
        }

        /// <summary>A place in the history as the Recent row shows it; the history page lists the same cards.</summary>
        internal static void BuildHistoryCard(RenderTreeBuilder row, ReadingHistoryEntry entry)
        {
            // These sequence numbers are the same ones the Recent row would use, and they only
            // need to be unique within the builder that calls this method.
            row.OpenComponent<HomeCard>(69);
            row.AddComponentParameter(70, "ShowImage", false);
            row.AddComponentParameter(71, "Title", entry.Title);
            row.AddComponentParameter(72, "Subtitle", PlaceDetail(entry));
            row.AddComponentParameter(73, "Href", entry.Href);
            row.AddComponentParameter(74, "Progress", entry.Progress);
            row.CloseComponent();
        }

        /// <summary>A story as the Stories row shows it; the stories page lists the same cards.</summary>
        internal static void BuildStoryCard(RenderTreeBuilder row, Story story, bool showImages)
        {
            // A card goes plain when the story has no image or when images are turned off. Either
            // one is enough to drop ShowImage.
            if (string.IsNullOrEmpty(story.ImageUrl) || !showImages)
            {
                row.OpenComponent<HomeCard>(79);
                row.AddComponentParameter(80, "ShowImage", false);
                row.AddComponentParameter(81, "Title", story.Title);
                row.AddComponentParameter(82, "Subtitle", story.Summary);
                row.AddComponentParameter(83, "Href", story.Href);
                row.CloseComponent();
            }
            else
            {
                row.OpenComponent<HomeCard>(84);
                row.AddComponentParameter(85, "Title", story.Title);
                row.AddComponentParameter(86, "Subtitle", story.Summary);
                row.AddComponentParameter(87, "Href", story.Href);
                row.AddComponentParameter(88, "ImageUrl", story.ImageUrl);
                // Story pictures come without a colour of their own, so both gradient ends use the
                // neutral palette line colour.
                row.AddComponentParameter(89, "From", FlatBehindPicture);
                row.AddComponentParameter(90, "To", FlatBehindPicture);
                row.CloseComponent();
            }
        }

        protected override void OnInitialized()
        {
            // Both bars are marked visible and not collapsible for this page before its first
            // render.
            var menuItem = new List<MenuStateItem>
            {
                new() { Title = "AppTopBar", Visible = true, CanCollapse = false },
                new() { Title = "AppBottomBar", Visible = true, CanCollapse = false }
            };

            State.Update(true, menuItem);
        }

        protected override async Task OnInitializedAsync()
        {
            // The history is awaited alone and rendered at once, so the lead card does not wait on
            // the three slower requests.
            _history = await History.GetAsync();
            StateHasChanged(); // the resume card doesn't wait for the rest

            // Three outstanding requests, three parts of the page, one StateHasChanged
            // each as they land, so no part waits on a slower one.
            var artwork = Artwork.GetAsync();
            // Uses the device's local date, so "today" follows the reader's own clock.
            var daily = Daily.GetAsync(DateOnly.FromDateTime(DateTime.Now));
            var stories = Stories.GetAsync();

            // The three tasks are already running. The loop only decides the order in which their
            // results are taken in.
            var remaining = new List<Task> { artwork, daily, stories };
            while (remaining.Count > 0)
            {
                // WhenAny returns the first finished task, which is then removed so the next pass
                // waits on the others. Awaiting it yields its result or throws its exception.
                var done = await Task.WhenAny(remaining);
                remaining.Remove(done);

                // Matched by reference to find which of the three requests finished.
                if (done == artwork)
                {
                    _artwork = await artwork;
                }
                else if (done == daily)
                {
                    _daily = await daily;
                }
                else
                {
                    _stories = await stories;
                }

                // One re-render per arrival, so each part appears as soon as its own data is
                // ready.
                StateHasChanged();
            }
        }

        /// <summary>
        /// <c>null</c> where images are off, so every card renders plain; the index's own
        /// ordering still decides when a passage has more than one.
        /// </summary>
        private ArtworkImage? PaintingFor(string book, int chapter, int? verse)
            => LayoutService.Settings.ShowImages ? _artwork?.ForPassage(book, chapter, verse) : null;

        /// <summary>
        /// Today's passage may span several verses, so the painting is looked up across
        /// all of them. A passage with no painting of its own still gets one: its book's
        /// own cover.
        /// </summary>
        private ArtworkImage? TodayBackdrop(DailyReference passage)
            => LayoutService.Settings.ShowImages && _artwork is { } index
                ? index.ForVerses(passage.Book, passage.Chapter, passage.FirstVerse, passage.LastVerse) ?? index.CoverFor(passage.Book)
                : null;

        /// <summary>
        /// The version and chapter this entry was left at, rather than the reader's
        /// current ones — "continue" should mean the place you stopped.
        /// </summary>
        private static string PlaceDetail(ReadingHistoryEntry entry)
            => string.Create(CultureInfo.InvariantCulture, $"{entry.Version} · chapter {entry.Chapter} of {entry.ChapterCount}");

        /// <summary>
        /// No part of the home reacts to these notifications, so the override is empty.
        /// </summary>
        protected override void OnStateChange(string propertyName)
        {
        }
    }
}
