using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Synevan.Bible.App.UI.Shared.Layouts;
using Synevan.Bible.DataObjects.Stories;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.App.UI.Pages;

/// <summary>
/// Where Home's Stories row leads with "View all": every story, each card opening its passage.
/// </summary>
[Layout(typeof(MainLayout))]
[Route("/stories")]
public class StoriesPage : ComponentBase
{
    [Inject] private IStoryService Stories { get; set; } = null!;
    [Inject] private ILayoutService LayoutService { get; set; } = null!;

    private IReadOnlyList<Story>? _stories;

    protected override async Task OnInitializedAsync() => _stories = await Stories.GetAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Synevan | Stories")));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, "Typo", Typo.h5);
        builder.AddComponentParameter(5, "HtmlTag", "h1");
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, "Stories")));
        builder.CloseComponent();

        if (_stories is not null)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "home-list");
            foreach (var story in _stories)
            {
                HomePage.BuildStoryCard(builder, story, LayoutService.Settings.ShowImages);
            }
            builder.CloseElement();
        }
    }
}
