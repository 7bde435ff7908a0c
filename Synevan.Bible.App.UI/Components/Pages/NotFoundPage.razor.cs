using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Synevan.Bible.App.UI.Shared.Layouts;
using Synevan.Bible.DataObjects.Menus;
using System.Collections.Generic;

namespace Synevan.Bible.App.UI.Components.Pages;

/// <summary>
///     Catch-all for addresses that match no other page, showing
///     <see cref="NotFound"/>. The <c>*pageRoute</c> parameter keeps the
///     whole path matchable, slashes included.
///     Menus still show: a mistyped address should not strand the person
///     with no way out but back.
/// </summary>
[Route("/{*pageRoute}")]
[Layout(typeof(MainLayout))]
public class NotFoundPage : ComponentBase
{
    /// <summary>
    /// The required modifier only forces object initializers to set this value. Blazor fills it
    /// from the cascading "State" value, and it is null if no such value is supplied.
    /// </summary>
    [CascadingParameter(Name = "State")]
    public required MenuState State { get; set; }
    /// <summary>The unmatched address.</summary>
    [Parameter]
    public string? PageRoute { get; set; }

    protected override void OnInitialized()
    {
        // Both bars are marked visible and not collapsible. This overrides whatever a previous
        // page configured, so navigation stays available from the error page.
        List<MenuStateItem> items =
            [
                new()
                {
                    Title = "AppTopBar",
                    Visible = true,
                    CanCollapse = false
                },
                new()
                {
                    Title = "AppBottomBar",
                    Visible = true,
                    CanCollapse = false
                }
            ];

        // This runs once per component instance. Moving between two unmatched addresses reuses the
        // instance, so the state is not set again.
        State.Update(true, items);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<NotFound>(0);
        builder.CloseComponent();
    }
}
