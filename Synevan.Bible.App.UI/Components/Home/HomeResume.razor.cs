using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Synevan.Bible.DataObjects.Artwork;

namespace Synevan.Bible.App.UI.Components.Home;

/// <summary>
///     The landing page's continue-reading strip: a full-width link with
///     an optional artwork image and its caption, a title and detail line,
///     an arrow and, while something is in progress, a progress bar.
/// </summary>
public class HomeResume : ComponentBase
{
    /// <summary>
    /// This scope attribute is required on every element for the strip's stylesheet to apply.
    /// </summary>
    private const string CssScope = "b-80yvp8xeia";

    private const string ArrowIcon = Icons.Material.Filled.ArrowForward;

    /// <summary>
    ///     Announced to assistive technology as one control saying both
    ///     the label (or title) and the detail.
    /// </summary>
    private string AriaLabel =>
        string.IsNullOrEmpty(Detail) ? Label ?? Title ?? string.Empty : $"{Label ?? Title}, {Detail}";

    /// <summary>
    ///     The thumbnail and full-size image offered to the browser by width.
    /// </summary>
    private string? SrcSet =>
        Image is null ? null : $"{Image.Thumb} 480w, {Image.Src} 1280w";

    /// <summary>
    ///     The artwork's colour, handed to the stylesheet as a CSS variable.
    /// </summary>
    private string? ImageStyle => Image is null ? null : $"--resume-colour:{Image.Colour}";

    /// <summary>
    /// This is the visible heading. It is also the spoken name when no Label is given.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string? Detail { get; set; }

    /// <summary>
    ///     What the strip should be announced as, in place of the title.
    /// </summary>
    [Parameter]
    public string? Label { get; set; }

    /// <summary>Reading progress, 0 to 100. A progress bar shows whenever a value is given.</summary>
    [Parameter]
    public int? Progress { get; set; }

    [Parameter]
    public string Href { get; set; } = "bible";

    /// <summary>
    /// Thumb is the default src. Src is offered at 1280w and Place.Title becomes the caption.
    /// Colour is passed to CSS as --resume-colour.
    /// </summary>
    [Parameter]
    public ArtworkImage? Image { get; set; }

    /// <summary>True while the artwork is still to come, so the strip is not styled as one without an image.</summary>
    [Parameter]
    public bool Pending { get; set; }

    /// <summary>
    /// This single link carries an aria-label, so the spans inside it are not read out separately.
    /// That is why the image, caption, arrow and progress bar are all marked aria-hidden.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "a");
        // "no-image" is applied only when there is no image and none is on its way. This stops the
        // layout from jumping when the artwork arrives.
        builder.AddAttribute(1, "class", Image is null && !Pending ? "home-resume no-image" : "home-resume");
        builder.AddAttribute(2, "href", Href);
        builder.AddAttribute(3, "aria-label", AriaLabel);
        builder.AddAttribute(4, "style", ImageStyle);
        builder.AddAttribute(5, CssScope);

        if (Image is not null)
        {
            builder.OpenRegion(6);
            RenderImage(builder, Image);
            builder.CloseRegion();
        }

        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "home-resume-label");
        builder.AddAttribute(9, CssScope);

        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "home-resume-title");
        builder.AddAttribute(12, CssScope);
        builder.AddContent(13, Title);
        builder.CloseElement();

        builder.AddMarkupContent(14, "\n        ");

        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "home-resume-detail");
        builder.AddAttribute(17, CssScope);
        builder.AddContent(18, Detail);
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(19, "\n\n    ");

        builder.OpenElement(20, "span");
        builder.AddAttribute(21, "class", "home-resume-go");
        builder.AddAttribute(22, "aria-hidden", "true");
        builder.AddAttribute(23, CssScope);
        builder.OpenComponent<MudIcon>(24);
        builder.AddComponentParameter(25, nameof(MudIcon.Icon), ArrowIcon);
        builder.CloseComponent();
        builder.CloseElement();

        // The progress value is rendered as a raw percentage width with no clamping. It is hidden
        // from assistive technology, so the aria-label must carry any progress wording itself.
        if (Progress.HasValue)
        {
            builder.OpenElement(26, "span");
            builder.AddAttribute(27, "class", "home-resume-progress");
            builder.AddAttribute(28, "aria-hidden", "true");
            builder.AddAttribute(29, CssScope);

            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "style", $"width:{Progress}%");
            builder.AddAttribute(32, CssScope);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderImage(RenderTreeBuilder builder, ArtworkImage image)
    {
        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "class", "home-resume-img");
        builder.AddAttribute(2, "src", image.Thumb);
        builder.AddAttribute(3, "srcset", SrcSet);
        // The sizes hint tells the browser the image fills 60% of the viewport from 960px up and
        // the full width below that. For example, a 1000px screen needs about 600px and picks the
        // 1280w source only on denser displays.
        builder.AddAttribute(4, "sizes", "(min-width: 960px) 60vw, 100vw");
        builder.AddAttribute(5, "alt");
        builder.AddAttribute(6, "decoding", "async");
        // High fetch priority is set because this image sits at the top of the landing page.
        builder.AddAttribute(7, "fetchpriority", "high");
        builder.AddAttribute(8, "crossorigin", "anonymous");
        builder.AddAttribute(9, CssScope);
        builder.CloseElement();

        builder.AddMarkupContent(10, "\n        ");

        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "home-resume-caption");
        builder.AddAttribute(13, "aria-hidden", "true");
        builder.AddAttribute(14, CssScope);
        builder.AddContent(15, image.Place.Title);
        builder.CloseElement();
    }
}
