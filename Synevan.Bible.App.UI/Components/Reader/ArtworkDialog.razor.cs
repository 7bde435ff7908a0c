/*
 * Renders a MudBlazor dialog that shows one artwork image under a title and a passage reference,
 * with a single Close button. The caller supplies the image and, optionally, a display name for
 * its book. Passage formats the reference from the image's place, and BuildRenderTree builds the
 * dialog tree by hand, reading both parameters each time it renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Synevan.Bible.DataObjects.Artwork;

namespace Synevan.Bible.App.UI.Components.Reader;

public class ArtworkDialog : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute on the frame and the image so that stylesheet rules keyed on
    /// this attribute reach those two elements.
    /// </summary>
    private const string CssScope = "b-5jug48g8jy";

    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    [Parameter] public ArtworkImage Image { get; set; } = null!;
    [Parameter] public string? BookName { get; set; }

    private string Passage
    {
        get
        {
            var place = Image.Place;
            // When no BookName is passed, the place's own book value is used upper-cased. For
            // example, book "gen", chapter 1 and verses 3 to 5 give "GEN 1:3-5". If LastVerse is 3
            // or absent the result is "GEN 1:3", and with no chapter it is just "GEN".
            var book = BookName ?? place.Book.ToUpperInvariant();

            if (place.Chapter is not int ch) return book;
            if (place.FirstVerse is not int from) return $"{book} {ch}";
            if (place.LastVerse is not int to || to == from)
                return $"{book} {ch}:{from}";

            return $"{book} {ch}:{from}-{to}";
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each call site has a fixed sequence number so the renderer can diff frames between
        // renders, so these numbers must stay unique and constant within this method.
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddComponentParameter(1, "ContentClass", "artwork-dialog-content");
        builder.AddAttribute(2, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(3);
            title.AddComponentParameter(4, "Typo", Typo.h6);
            title.AddAttribute(5, "ChildContent", (RenderFragment)(text => text.AddContent(6, Image.Place.Title)));
            title.CloseComponent();
            title.AddMarkupContent(7, "\n        ");
            title.OpenComponent<MudText>(8);
            title.AddComponentParameter(9, "Typo", Typo.caption);
            title.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, Passage)));
            title.CloseComponent();
        }));
        builder.AddAttribute(12, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenElement(13, "div");
            content.AddAttribute(14, "class", "artwork-dialog-frame");
            // The image's colour is passed to the stylesheet as a CSS custom property on the
            // frame.
            content.AddAttribute(15, "style", "--fig-colour: " + Image.Colour);
            content.AddAttribute(16, CssScope);
            content.OpenElement(17, "img");
            content.AddAttribute(18, "src", Image.Src);
            content.AddAttribute(19, "alt", Image.Place.Title);
            content.AddAttribute(20, "width", Image.Width);
            content.AddAttribute(21, "height", Image.Height);
            content.AddAttribute(22, "crossorigin", "anonymous");
            content.AddAttribute(23, CssScope);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.AddAttribute(24, "DialogActions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<MudButton>(25);
            actions.AddComponentParameter(26, "Color", Color.Primary);
            actions.AddComponentParameter(27, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog!.Close()));
            actions.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, "Close")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
