using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Synevan.Bible.App.UI.Components.Home;

/// <summary>
///     One shelf on the landing page: a title, an optional "View all"
///     link, and its cards, either in a row or placed as they come.
/// </summary>
public class HomeSection : ComponentBase
{
    /// <summary>
    /// This scope attribute is required on every element for the section's stylesheet to apply.
    /// </summary>
    private const string CssScope = "b-xp4szdfgms";

    /// <summary>Where "View all" leads. Omitted for a shelf with nothing more to show.</summary>
    [Parameter]
    public string? ViewAllHref { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [Parameter]
    [EditorRequired]
    public string Title { get; set; } = string.Empty;

    /// <summary>Whether to wrap the cards in a row. When false, the children are placed directly in the section.</summary>
    [Parameter]
    public bool AsRow { get; set; } = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "home-section");
        // The title labels the section landmark and is also shown as its h2.
        builder.AddAttribute(2, "aria-label", Title);
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "home-section-head");
        builder.AddAttribute(6, CssScope);

        builder.OpenElement(7, "h2");
        builder.AddAttribute(8, "class", "home-section-title");
        builder.AddAttribute(9, CssScope);
        builder.AddContent(10, Title);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(ViewAllHref))
        {
            builder.OpenElement(11, "a");
            builder.AddAttribute(12, "class", "home-section-all");
            builder.AddAttribute(13, "href", ViewAllHref);
            builder.AddAttribute(14, CssScope);
            builder.AddContent(15, "View all");
            builder.CloseElement();
        }

        builder.CloseElement();

        // When AsRow is false, the children become direct children of the section element, so they
        // need their own layout wrapper.
        if (AsRow)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "home-row");
            builder.AddAttribute(18, CssScope);
            // ChildContent is null-tolerant here. A null fragment adds nothing and leaves an empty
            // row.
            builder.AddContent(19, ChildContent);
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(20, ChildContent);
        }

        builder.CloseElement();
    }
}
