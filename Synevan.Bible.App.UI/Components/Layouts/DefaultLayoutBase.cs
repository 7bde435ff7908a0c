/*
 * Renders a horizontal MudBlazor stack with a fixed-size logo and, when Title is non-empty, the
 * title twice, each copy in MudHidden so one shows per screen-width range. The tree is built by
 * hand, so BuildTitle offsets a caller-given base sequence number.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Synevan.Bible.App.UI.Components.Layouts;

public class DefaultLayoutBase : ComponentBase
{
    [Parameter]
    public string Title { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddComponentParameter(1, "Row", true);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudImage>(3);
            stack.AddComponentParameter(4, "Src", "_content/Synevan.Bible.App.UI/static/img/svg/raIcon.svg");
            stack.AddComponentParameter(5, "Alt", "RA Logo");
            stack.AddComponentParameter(6, "Elevation", 0);
            stack.AddComponentParameter(7, "Class", "rounded-lg");
            stack.AddComponentParameter(8, "Style", "width:100px; height:100px");
            stack.CloseComponent();

            if (!string.IsNullOrEmpty(Title))
            {
                // This call uses sequences 9 to 17 (base plus 0 to 8), leaving 18 for the markup
                // and 19 onward for the second call; changing BuildTitle's offsets means moving
                // these bases.
                BuildTitle(stack, 9, Breakpoint.SmAndDown, Typo.h4);
                stack.AddMarkupContent(18, "\n        ");
                BuildTitle(stack, 19, Breakpoint.MdAndUp, Typo.h6);
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Title is read here at render time, not passed in; hiddenAt names the breakpoint range where
    /// MudHidden hides this copy.
    /// </summary>
    private void BuildTitle(RenderTreeBuilder builder, int sequence, Breakpoint hiddenAt, Typo typo)
    {
        builder.OpenComponent<MudHidden>(sequence);
        builder.AddComponentParameter(sequence + 1, "Breakpoint", hiddenAt);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(hidden =>
        {
            hidden.OpenComponent<MudText>(sequence + 3);
            hidden.AddComponentParameter(sequence + 4, "Typo", typo);
            hidden.AddComponentParameter(sequence + 5, "Class", "mx-10 my-auto");
            hidden.AddComponentParameter(sequence + 6, "GutterBottom", true);
            hidden.AddAttribute(sequence + 7, "ChildContent", (RenderFragment)(text =>
            {
                text.AddContent(sequence + 8, Title);
            }));
            hidden.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
