/*
 * Renders the not-found message. It sets the document title to "Not Found", then shows a column
 * holding a flat paper with an alert paragraph and an info box pointing the user back to the
 * address or the navigation menu. The content is fixed, and the component takes no parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Synevan.Bible.App.UI.Components.Pages;

public class NotFound : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, nameof(PageTitle.ChildContent), (RenderFragment)(title => title.AddContent(2, "Not Found")));
        builder.CloseComponent();

        builder.AddMarkupContent(3, "\r\n\r\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "d-flex flex-column mud-width-full mt-4");

        builder.OpenComponent<MudPaper>(6);
        // Elevation 0 draws the paper flat, unlike the raised card in DefaultLayout.
        builder.AddComponentParameter(7, nameof(MudPaper.Elevation), 0);
        builder.AddComponentParameter(8, nameof(MudPaper.Class), "pa-8");
        builder.AddComponentParameter(9, nameof(MudPaper.Width), "100%");
        builder.AddComponentParameter(10, nameof(MudPaper.MaxWidth), "500px");
        // Inserted as raw markup, so the role="alert" paragraph reaches the page exactly as
        // written.
        builder.AddAttribute(11, nameof(MudPaper.ChildContent), (RenderFragment)(paper =>
            paper.AddMarkupContent(12, "<p role=\"alert\">Sorry, there's nothing at this address.</p>")));
        builder.CloseComponent();

        builder.AddMarkupContent(13, "\r\n    ");

        builder.OpenComponent<MudAlert>(14);
        builder.AddComponentParameter(15, nameof(MudAlert.Severity), Severity.Info);
        builder.AddComponentParameter(16, nameof(MudAlert.Class), "mt-4 mud-width-full");
        builder.AddComponentParameter(17, nameof(MudAlert.Style), "max-width:500px;");
        builder.AddAttribute(18, nameof(MudAlert.ChildContent), (RenderFragment)(alert =>
            alert.AddContent(19, "Please check url is correct and try again or use nav menu.")));
        builder.CloseComponent();

        // Closes the column div that holds both the paper and the info box.
        builder.CloseElement();
    }
}
