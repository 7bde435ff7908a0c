/*
 * Renders a poster tile as a single anchor element. The From and To gradient stops travel as CSS
 * variables in the anchor's style. An image area appears when ShowImage is true. A body holds the
 * title, the subtitle, an optional progress bar and a foot with an optional rating and an arrow.
 * BuildRenderTree lays out the anchor and body, and hands the image, progress and foot to helper
 * methods, each wrapped in its own region. Nothing is kept between renders, so every render reads
 * the parameters afresh.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System.Globalization;

namespace Synevan.Bible.App.UI.Components.Home;

/// <summary>
///     A portrait tile in the app's poster wall: a gradient background,
///     an optional image, the title and subtitle stacked at the foot, and
///     optionally a progress bar, a star rating and an arrow.
/// </summary>
public class HomeCard : ComponentBase
{
    /// <summary>
    /// Added as a value-less attribute to each element the card emits itself, but not to the
    /// MudIcon components, which get their styling hooks through parameters instead.
    /// </summary>
    private const string CssScope = "b-z6puey9cgy";

    /// <summary>
    /// MudBlazor's icons, handed to MudIcon as its Icon.
    /// </summary>
    private const string StarIcon = Icons.Material.Filled.Star;

    /// <summary>
    /// The one icon drawn on every card, whatever the other parameters hold.
    /// </summary>
    private const string ArrowIcon = Icons.Material.Outlined.ArrowForward;

    /// <summary>
    /// With the defaults this yields "--card-from:#f9b233;--card-to:#c0392b". Both values are
    /// inserted as they stand, so any CSS colour or var() expression passes through.
    /// </summary>
    private string CardStyle => $"--card-from:{From};--card-to:{To}";

    /// <summary>
    /// EditorRequired only makes tooling warn when a caller omits it; at run time an omitted title
    /// renders an empty span.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string Title { get; set; } = string.Empty;

    /// <summary>The muted facts line under the title, already joined for reading.</summary>
    [Parameter]
    public string? Subtitle { get; set; }

    /// <summary>Reading progress, 0 to 100. A progress bar shows whenever a value is given.</summary>
    [Parameter]
    public int? Progress { get; set; }

    /// <summary>
    /// Shown in the foot only when it has a value; see the formatting in RenderFoot.
    /// </summary>
    [Parameter]
    public double? Rating { get; set; }

    /// <summary>
    /// A relative address, resolved against the app's base path by the browser.
    /// </summary>
    [Parameter]
    public string Href { get; set; } = "bible";

    /// <summary>
    ///     False for a text-only tile: the image area is left out.
    /// </summary>
    [Parameter]
    public bool ShowImage { get; set; } = true;

    /// <summary>Image address for this tile; omitted, the image area stays empty.</summary>
    [Parameter]
    public string? ImageUrl { get; set; }

    /// <summary>First stop of the gradient, a colour or variable rendered onto this card.</summary>
    [Parameter]
    public string From { get; set; } = "#f9b233";

    /// <summary>Second stop of the gradient.</summary>
    [Parameter]
    public string To { get; set; } = "#c0392b";

    /// <summary>
    /// Sequence numbers are fixed constants so the renderer can diff frames between renders; they
    /// must not be computed or reordered.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        // The extra home-card-text class is the only marker of a tile without an image area.
        builder.AddAttribute(1, "class", ShowImage ? "home-card" : "home-card home-card-text");
        builder.AddAttribute(2, "href", Href);
        builder.AddAttribute(3, "style", CardStyle);
        builder.AddAttribute(4, CssScope);

        if (ShowImage)
        {
            // A region gives RenderImage its own sequence numbering, so it can restart at 0
            // without clashing with the numbers used here.
            builder.OpenRegion(5);
            RenderImage(builder);
            builder.CloseRegion();
        }

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "home-card-body");
        builder.AddAttribute(8, CssScope);

        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "home-card-title");
        builder.AddAttribute(11, CssScope);
        builder.AddContent(12, Title);
        builder.CloseElement();

        // Whitespace between the two inline spans, so the title and subtitle do not run together
        // as text.
        builder.AddMarkupContent(13, "\n        ");

        // The subtitle span is emitted even when Subtitle is null; it is then simply empty.
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "home-card-subtitle");
        builder.AddAttribute(16, CssScope);
        builder.AddContent(17, Subtitle);
        builder.CloseElement();

        // A value of 0 still shows the bar, because only null hides it.
        if (Progress.HasValue)
        {
            builder.OpenRegion(18);
            RenderProgress(builder);
            builder.CloseRegion();
        }

        // The foot is always rendered because the arrow in it is unconditional.
        builder.OpenRegion(19);
        RenderFoot(builder);
        builder.CloseRegion();

        // Closes the body div first, then the anchor; swapping these would break the element
        // nesting.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The wrapper div is emitted even with no ImageUrl, so the tile keeps its image area empty
    /// rather than collapsing it.
    /// </summary>
    private void RenderImage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "home-card-image");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddAttribute(3, CssScope);

        if (!string.IsNullOrEmpty(ImageUrl))
        {
            builder.OpenElement(4, "img");
            builder.AddAttribute(5, "src", ImageUrl);
            // The overload with no value adds alt as an empty attribute, so screen readers skip
            // the image; the wrapper is aria-hidden as well.
            builder.AddAttribute(6, "alt");
            builder.AddAttribute(7, "loading", "lazy");
            builder.AddAttribute(8, "decoding", "async");
            builder.AddAttribute(9, "crossorigin", "anonymous");
            builder.AddAttribute(10, CssScope);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Progress is written both to aria-valuenow and to the inner span's width. For example, 40
    /// gives aria-valuenow 40 and width:40%.
    /// </summary>
    private void RenderProgress(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "home-card-progress");
        builder.AddAttribute(2, "role", "progressbar");
        builder.AddAttribute(3, "aria-valuemin", "0");
        builder.AddAttribute(4, "aria-valuemax", "100");
        builder.AddAttribute(5, "aria-valuenow", Progress);
        builder.AddAttribute(6, "aria-label", "Reading progress");
        builder.AddAttribute(7, CssScope);

        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "style", $"width:{Progress}%");
        builder.AddAttribute(10, CssScope);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The rating span appears only when Rating has a value, and the arrow icon follows it either
    /// way.
    /// </summary>
    private void RenderFoot(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "home-card-foot");
        builder.AddAttribute(2, CssScope);

        if (Rating.HasValue)
        {
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "home-card-rating");
            builder.AddAttribute(5, CssScope);

            builder.OpenComponent<MudIcon>(6);
            builder.AddComponentParameter(7, nameof(MudIcon.Icon), StarIcon);
            builder.AddComponentParameter(8, nameof(MudIcon.Size), Size.Small);
            builder.AddComponentParameter(9, nameof(MudIcon.Color), Color.Primary);
            builder.CloseComponent();

            builder.AddContent(10, " ");
            // InvariantCulture keeps a dot as the separator whatever the user's locale. "0.0"
            // shows exactly one decimal, so 4 renders "4.0" and 3.87 renders "3.9".
            builder.AddContent(11, Rating.Value.ToString("0.0", CultureInfo.InvariantCulture));
            builder.CloseElement();
        }

        builder.OpenComponent<MudIcon>(12);
        builder.AddComponentParameter(13, nameof(MudIcon.Icon), ArrowIcon);
        builder.AddComponentParameter(14, nameof(MudIcon.Size), Size.Small);
        builder.AddComponentParameter(15, nameof(MudIcon.Class), "home-card-arrow");
        builder.CloseComponent();

        builder.CloseElement();
    }
}
