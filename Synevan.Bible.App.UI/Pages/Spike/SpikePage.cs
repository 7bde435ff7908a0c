/*
 * Loads a JavaScript module after the first render and passes it the passage element and a .NET
 * reference, so verse taps call back into OnVerseTapped. That callback stores the verse number,
 * anchor and status, which the action, dismiss and note handlers then update. Disposal detaches
 * the script and releases the reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Synevan.Bible.App.UI.Components.Controls;
using System;
using System.Threading.Tasks;

namespace Synevan.Bible.App.UI.Pages.Spike
{
[Microsoft.AspNetCore.Components.Layout(typeof(Shared.Layouts.MainLayout))]
[Microsoft.AspNetCore.Components.Route("/spike")]
public partial class SpikePage : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime JsRuntime { get; set; } = null!;

    private ElementReference _passage;
    private DotNetObjectReference<SpikePage>? _self;
    private IJSObjectReference? _module;

    private int? _selected;
    private AnchorRect? _anchor;
    private bool _noteOpen;
    private double _position = 60;
    private string _note = string.Empty;
    private string _status = "Ready.";

    [JSInvokable]
    public void OnVerseTapped(string verse, AnchorRect rect)
    {
        // The tapped verse must be an integer string; anything else makes int.Parse throw.
        _selected = int.Parse(verse, System.Globalization.CultureInfo.InvariantCulture);
        _anchor = rect;
        _status = $"Selected verse {verse}.";
        // The call comes from JavaScript rather than a Blazor event, so the page is not
        // re-rendered unless asked.
        StateHasChanged();
    }

    public async ValueTask DisposeAsync()
    {
        if (_module is not null)
        {
            // If the circuit is gone, these calls throw JSDisconnectedException, which is ignored
            // so that _self is still disposed.
            try
            {
                await _module.InvokeVoidAsync("detach", _passage);
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
            }
        }

        _self?.Dispose();
        GC.SuppressFinalize(this);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _passage is only bound after rendering, and the module is imported and wired once.
        if (firstRender)
        {
            _module = await JsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/Synevan.Bible.App.UI/static/js/controls.js");
            _self = DotNetObjectReference.Create(this);
            await _module.InvokeVoidAsync("observeTaps", _passage, _self);
        }
    }

    private void OnAction(string action)
    {
        _status = $"{action} on verse {_selected}.";
        if (action == "note")
        {
            _noteOpen = true;
        }
    }

    private void Dismiss()
    {
        _selected = null;
        _anchor = null;
    }

    private void SaveNote()
    {
        _status = $"Saved note on verse {_selected}: {_note}";
        _noteOpen = false;
        _note = string.Empty;
    }
}
}
