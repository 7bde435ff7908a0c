/*
 * Frames every page that uses it in a single centred card. The MudBlazor theme provider is
 * rendered first with the current theme. A full-viewport-height flex container then centres a
 * column vertically. In that column the page body sits inside a raised paper, with an info alert
 * beneath it. The alert shows the app name and a Support link. Each nested piece is a separate
 * method handed to its parent component as a RenderFragment.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Synevan.Bible.Common.Settings;

namespace Synevan.Bible.App.UI.Components.Layouts;

/// <summary>
///     Generic layout: the app's theme and the page body on a single
///     centred card, with the app's name and a support link beneath it.
/// </summary>
public class DefaultLayout : LayoutComponentBase
{
    #region -=-=-=-=-=- Properties -=-=-=-=-=-

    [Parameter]
    public string? Title { get; set; }
    #endregion

    /// <summary>
    /// The theme provider comes before the container so that the MudBlazor components inside render
    /// with ThemeProvider.Current.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, nameof(MudThemeProvider.Theme), ThemeProvider.Current);
        builder.CloseComponent();

        builder.AddMarkupContent(2, "\r\n");

        builder.OpenComponent<MudContainer>(3);
        builder.AddComponentParameter(4, nameof(MudContainer.MaxWidth), MaxWidth.Small);
        builder.AddComponentParameter(5, nameof(MudContainer.Class), "d-flex align-center");
        builder.AddComponentParameter(6, nameof(MudContainer.Style), "height: 100vh;");
        // RenderCard is converted to a RenderFragment, so it runs inside the container's own
        // render and numbers its frames from 0.
        builder.AddAttribute(7, nameof(MudContainer.ChildContent), (RenderFragment)RenderCard);
        builder.CloseComponent();
    }

    /// <summary>
    /// The paper and the alert are capped at 500px and stretch to full width below that, so they
    /// line up.
    /// </summary>
    private void RenderCard(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-column mud-width-full");

        builder.OpenComponent<MudPaper>(2);
        builder.AddComponentParameter(3, nameof(MudPaper.Elevation), 25);
        builder.AddComponentParameter(4, nameof(MudPaper.Class), "pa-8");
        builder.AddComponentParameter(5, nameof(MudPaper.Width), "100%");
        builder.AddComponentParameter(6, nameof(MudPaper.MaxWidth), "500px");
        // Body is the routed page's content supplied through LayoutComponentBase.
        builder.AddAttribute(7, nameof(MudPaper.ChildContent), (RenderFragment)(paper => paper.AddContent(8, Body)));
        builder.CloseComponent();

        builder.AddMarkupContent(9, "\r\n        ");

        builder.OpenComponent<MudAlert>(10);
        builder.AddComponentParameter(11, nameof(MudAlert.Severity), Severity.Info);
        builder.AddComponentParameter(12, nameof(MudAlert.Class), "mt-8 mud-width-full");
        builder.AddComponentParameter(13, nameof(MudAlert.Style), "max-width:500px;");
        builder.AddAttribute(14, nameof(MudAlert.ChildContent), (RenderFragment)RenderSupport);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Produces "&lt;AppName&gt; - Support", where Support is a link. The link's Href is read from
    /// configuration key "Support:EmailAddress" on each render.
    /// </summary>
    private void RenderSupport(RenderTreeBuilder builder)
    {
        builder.AddContent(0, ThemeProvider.AppName);
        builder.AddContent(1, " - ");

        builder.OpenComponent<MudLink>(2);
        builder.AddComponentParameter(3, nameof(MudLink.Class), "cursor-pointer");
        builder.AddComponentParameter(4, nameof(MudLink.Color), Color.Info);
        builder.AddComponentParameter(5, nameof(MudLink.Href), SettingProvider.Configuration["Support:EmailAddress"]);
        builder.AddAttribute(6, nameof(MudLink.ChildContent), (RenderFragment)(link => link.AddContent(7, "Support")));
        builder.CloseComponent();
    }
}
