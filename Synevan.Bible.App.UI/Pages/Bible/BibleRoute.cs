using Microsoft.AspNetCore.Components;
using Synevan.Bible.App.UI.Shared.Layouts;
using System;

namespace Synevan.Bible.App.UI.Pages.Bible;

/// <summary>
///     Deep links into the reader: the shareable, bookmarkable address of
///     a chapter. It renders nothing itself; it hands the reference,
///     translation and verse from the query string to the layout's
///     reading sheet, and closes the sheet again when it goes away.
/// </summary>
[Route("/bible")]
[Layout(typeof(MainLayout))]
public class BibleRoute : ComponentBase, IDisposable
{
    /// <summary>The reference to open, from the "ref" query value.</summary>
    [SupplyParameterFromQuery(Name = "ref")]
    [Parameter]
    public string? Ref { get; set; }

    /// <summary>The translation the deep-link asks for, from the "v" query value.</summary>
    [SupplyParameterFromQuery(Name = "v")]
    [Parameter]
    public string? Version { get; set; }

    /// <summary>The verse number to scroll to, from the "at" query value.</summary>
    [SupplyParameterFromQuery(Name = "at")]
    [Parameter]
    public int? At { get; set; }

    /// <summary>
    /// Supplied by MainLayout as a cascading value. It is null when this page is rendered under any
    /// other layout, and OnParametersSet assumes it is present.
    /// </summary>
    [CascadingParameter]
    private MainLayout? Layout { get; set; }

    /// <summary>
    ///     Shut the sheet whenever this stops being the thing on screen,
    ///     so nothing opened over it outlives what it was opened over.
    /// </summary>
    public void Dispose() => Layout?.HideReader();

    /// <summary>
    /// This runs on every parameter change, not only the first render. Following a link to another
    /// passage re-opens the sheet with the new reference, translation and verse. ShowReader only
    /// queues the re-render, so nothing here waits for it.
    /// </summary>
    protected override void OnParametersSet()
    {
        Layout!.ShowReader(new ReaderLink(Ref, Version, At));
    }
}
