/*
 * Gates its child content by role. When Roles is set, the content is wrapped in AuthorizeView for
 * those roles; when Roles is null, it renders for everyone.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;

namespace Synevan.Bible.App.UI.Components.Navigation;

public class MenuItemWrapper : ComponentBase
{
    [Parameter]
    public string? Roles { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Roles != null)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, nameof(AuthorizeView.Roles), Roles);
            // The authentication state is ignored, and no NotAuthorized fragment is supplied, so
            // other users see nothing.
            builder.AddAttribute(2, nameof(AuthorizeView.ChildContent),
                (RenderFragment<AuthenticationState>)(_ => authorized => authorized.AddContent(3, ChildContent)));
            builder.CloseComponent();
        }
        else
        {
            builder.AddContent(4, ChildContent);
        }
    }
}
