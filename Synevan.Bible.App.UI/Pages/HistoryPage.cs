using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Synevan.Bible.App.UI.Shared.Layouts;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.App.UI.Pages;

/// <summary>
/// Where Home's Recent row leads with "View all": every place in the reading history, newest
/// first, each card opening the reader where it was left.
/// </summary>
[Layout(typeof(MainLayout))]
[Route("/history")]
public class HistoryPage : ComponentBase
{
    [Inject] private IReadingHistoryStore History { get; set; } = null!;

    private IReadOnlyList<ReadingHistoryEntry>? _history;

    protected override async Task OnInitializedAsync() => _history = await History.GetAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
        => HomePage.BuildViewAll(builder, "Recent", _history is not { } history ? null : list =>
        {
            if (history.Count == 0)
            {
                list.AddMarkupContent(0, "<p>Nothing read yet: the chapters you read are listed here.</p>");
            }
            foreach (var entry in history)
            {
                HomePage.BuildHistoryCard(list, entry);
            }
        });
}
