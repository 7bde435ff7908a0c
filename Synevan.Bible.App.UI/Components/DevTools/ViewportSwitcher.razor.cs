/*
 * Adds a development-only viewport switcher that, after the first render, imports a script module
 * and passes it a .NET reference, so script can call ShowPage to move within the app. It activates
 * only when the DevTools:ViewportSwitcher setting parses as true and the app's base host is
 * localhost or 127.0.0.1. Disposal detaches the module and releases both references.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Synevan.Bible.Common.Settings;
using System;
using System.Threading.Tasks;

namespace Synevan.Bible.App.UI.Components.DevTools;

public class ViewportSwitcher : ComponentBase, IAsyncDisposable
{
    private DotNetObjectReference<ViewportSwitcher>? _self;
    private IJSObjectReference? _module;

    [Inject] private IJSRuntime JsRuntime { get; set; } = default!;
    [Inject] private NavigationManager NavigationManager { get; set; } = default!;

    /// <summary>
    /// Called from script; replace: true overwrites the current history entry rather than adding
    /// one.
    /// </summary>
    [JSInvokable]
    public void ShowPage(string url)
    {
        NavigationManager.NavigateTo(url, forceLoad: false, replace: true);
    }

    public async ValueTask DisposeAsync()
    {
        // _module stays null when the switcher was never enabled, so there is nothing to detach.
        if (_module is not null)
        {
            try
            {
                await _module.InvokeVoidAsync("detach");
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                /* The JS runtime is already gone. */
            }
        }

        _self?.Dispose();
        GC.SuppressFinalize(this);
    }

    protected override async Task OnAfterRenderAsync(Boolean firstRender)
    {
        if (firstRender && IsEnabled())
        {
            _module = await JsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/Synevan.Bible.App.UI/static/js/viewport.js");

            _self = DotNetObjectReference.Create(this);
            await _module.InvokeVoidAsync("attach", _self);
        }
    }

    private Boolean IsEnabled()
    {
        // A missing or unparsable value, or false, disables it: "True" parses as true, "yes" fails
        // to parse.
        if (!Boolean.TryParse(SettingProvider.Configuration?["DevTools:ViewportSwitcher"], out var enabled) || !enabled)
        {
            return false;
        }

        Uri uri = new Uri(NavigationManager.BaseUri);
        return uri.Host is "localhost" or "127.0.0.1";
    }
}
