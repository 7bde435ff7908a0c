/*
 * Shows every story on one page. The stories are fetched once when the component initialises.
 * Until they arrive, the shared view-all builder gets null instead of a list builder. Once they
 * are loaded, each story becomes a card.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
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
        => HomePage.BuildViewAll(builder, "Stories", _stories is not { } stories ? null : list =>
        {
            foreach (var story in stories)
            {
                // ShowImages is read each time the list is built, so cards follow the setting
                // current at that render.
                HomePage.BuildStoryCard(list, story, LayoutService.Settings.ShowImages);
            }
        });
}
