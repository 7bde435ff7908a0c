/*
 * Abstract Blazor page base that supplies injected layout, platform, logging and navigation
 * services, and reports changes to its loading flag through a hook each derived page must
 * implement.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.App.UI.Components.Providers;

public abstract class PageProviderBase<TPage> : ComponentBase
{
    protected const string NOVALUETEXT = "Not Set";

    private bool _isLoading = true;

    [Inject] protected ILayoutService LayoutService { get; set; } = null!;
    [Inject] protected IPlatformService PlatformService { get; set; } = null!;
    [Inject] protected ILogger<TPage> Logger { get; set; } = null!;
    [Inject] protected NavigationManager NavigationManager { get; set; } = null!;
    protected bool IsLoading
    {
        get => _isLoading;
        set
        {
            _isLoading = value;
            // The hook fires on every assignment, even when the value is unchanged.
            OnStateChange(nameof(IsLoading));
        }
    }

    protected void RemoveQueryStrings()
    {
        // Keeps the text before the first '?', so "app/read?b=1" becomes "app/read".
        var to = NavigationManager.Uri.Split("?")[0];
        // It only navigates when a query was present, without a full reload, and replaces the
        // history entry.
        if (to != NavigationManager.Uri)
            NavigationManager.NavigateTo(to, false, true);
    }

    protected abstract void OnStateChange(string propertyName);
}
