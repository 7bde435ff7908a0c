using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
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
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Synevan | Recent")));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(3);
        builder.AddComponentParameter(4, "Typo", Typo.h5);
        builder.AddComponentParameter(5, "HtmlTag", "h1");
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(7, "Recent")));
        builder.CloseComponent();

        if (_history is { Count: 0 })
        {
            builder.AddMarkupContent(8, "<p>Nothing read yet: the chapters you read are listed here.</p>");
        }
        else if (_history is not null)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "home-list");
            foreach (var entry in _history)
            {
                HomePage.BuildHistoryCard(builder, entry);
            }
            builder.CloseElement();
        }
    }
}
