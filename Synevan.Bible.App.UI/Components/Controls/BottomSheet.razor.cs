using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;

namespace Synevan.Bible.App.UI.Components.Controls;

/// <summary>
/// Bottom sheet with a swipe gesture.
/// <see cref="ChildContent"/> is the sheet body; <see cref="Title"/> feeds the slim header
/// and <c>aria-label</c>. JS owns the swipe gesture and focus trap; the Escape key is handled
/// here. All of them must produce a <see cref="RequestClose"/> so the owner's state stays in sync.
/// </summary>
public partial class BottomSheet : ComponentBase, IAsyncDisposable
{
    private ElementReference _sheet;
    private ElementReference _handle;
    private DotNetObjectReference<BottomSheet>? _self;
    private IJSObjectReference? _module;
    private bool _attached;

    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    [Parameter]
    public bool Open { get; set; }

    [Parameter]
    public EventCallback<bool> OpenChanged { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    [JSInvokable]
    public async Task RequestClose()
    {
        // Set locally first so the sheet hides even when the owner does not bind OpenChanged.
        Open = false;
        await OpenChanged.InvokeAsync(false);
        // Calls arriving from JS do not re-render the component on their own.
        StateHasChanged();
    }

    public async ValueTask DisposeAsync()
    {
        await DetachAsync();
        if (_module != null)
        {
            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // Circuit went away — the module went with it.
            }
        }
        _self?.Dispose();
        GC.SuppressFinalize(this);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag limits attachSheet to once per opening rather than once per render.
        if (Open && !_attached)
        {
            // The module and the .NET reference are kept across open/close cycles and reused on
            // the next opening.
            _module ??= await JsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/Synevan.Bible.App.UI/static/js/controls.js");
            _self ??= DotNetObjectReference.Create(this);
            await _module.InvokeVoidAsync("attachSheet", _sheet, _handle, _self);
            _attached = true;
            // Focus goes to the sheet so Escape reaches OnKeyDown; tabindex -1 lets the div take
            // focus.
            await _sheet.FocusAsync();
        }
        else if (!Open && _attached)
        {
            await DetachAsync();
        }
    }

    private async Task DetachAsync()
    {
        if (_attached && _module != null)
        {
            // Cleared before the call, so a disconnected circuit does not leave the sheet marked
            // attached.
            _attached = false;
            try
            {
                await _module.InvokeVoidAsync("detach", _sheet);
            }
            catch (JSDisconnectedException)
            {
                // Circuit went away — nothing to clean up.
            }
        }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            await RequestClose();
        }
    }
}
