/*
 * Sets the document title through PageTitle to the app's short name, followed by " | " and Name
 * when Name is non-empty. For example, Name "Search" gives "<AppSmallName> | Search".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Synevan.Bible.Common.Settings;

namespace Synevan.Bible.App.UI.Components.Page;

public class Title : ComponentBase
{
    private string FullName =>
        ThemeProvider.AppSmallName
        + (!string.IsNullOrEmpty(Name)
            ? " | " + Name
            : string.Empty);

    [Parameter]
    public string? Name { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, nameof(PageTitle.ChildContent), (RenderFragment)(title => title.AddContent(2, FullName)));
        builder.CloseComponent();
    }
}
