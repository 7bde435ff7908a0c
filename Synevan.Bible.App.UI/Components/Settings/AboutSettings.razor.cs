using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Synevan.Bible.Common.Settings;

namespace Synevan.Bible.App.UI.Components.Settings;

/// <summary>Build info and data-source credit.</summary>
public class AboutSettings : ComponentBase
{
    /// <summary>
    /// Each integer argument is a fixed sequence number that Blazor's diff uses to match frames
    /// between renders, so keep them unique and increasing in source order when inserting or moving
    /// content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "set-card");
        __builder.OpenComponent<MudText>(2);
        __builder.AddComponentParameter(3, "Typo", Typo.subtitle2);
        __builder.AddComponentParameter(4, "Color", Color.Primary);
        __builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, "Version")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\n    ");
        __builder.OpenComponent<MudText>(8);
        __builder.AddComponentParameter(9, "Typo", Typo.body2);
        // AppVersion.Display is read each time this fragment renders and is not stored in the
        // component.
        __builder.AddAttribute(10, "ChildContent", (RenderFragment)(content => content.AddContent(11, AppVersion.Display)));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\n\n");
        __builder.OpenElement(13, "div");
        __builder.AddAttribute(14, "class", "set-card");
        __builder.OpenComponent<MudText>(15);
        __builder.AddComponentParameter(16, "Typo", Typo.subtitle2);
        __builder.AddComponentParameter(17, "Color", Color.Primary);
        __builder.AddAttribute(18, "ChildContent", (RenderFragment)(content => content.AddContent(19, "Bible text")));
        __builder.CloseComponent();
        __builder.AddMarkupContent(20, "\n    ");
        __builder.OpenComponent<MudText>(21);
        __builder.AddComponentParameter(22, "Typo", Typo.body2);
        __builder.AddAttribute(23, "ChildContent", (RenderFragment)(content => content.AddContent(24, "Each translation's copyright and licence are shown under the passage in the reader.")));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
