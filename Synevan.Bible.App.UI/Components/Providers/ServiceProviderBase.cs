/*
 * Adds an injected data service of the given type and a ShowNewItem parameter to the page base.
 */
using Microsoft.AspNetCore.Components;

namespace Synevan.Bible.App.UI.Components.Providers;

public abstract class ServiceProviderBase<TPage, TDataService> : PageProviderBase<TPage>
{
    [Inject] protected TDataService DataService { get; set; } = default!;

    [Parameter] public bool ShowNewItem { get; set; }
}
