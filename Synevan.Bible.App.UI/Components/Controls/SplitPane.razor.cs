using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Synevan.Bible.App.UI.Components.Controls;

/// <summary>
/// Two panes with a draggable divider; constrains both panes to a working minimum width.
/// <see cref="Position"/> is the percentage allocated to <see cref="First"/>; round-trip via
/// <see cref="PositionChanged"/> so the parent owns persistence. The pointer drag is wired
/// in JS for performance — keyboard adjustments route through <c>@onkeydown</c>.
/// </summary>
public partial class SplitPane : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Percentage points moved per arrow press: 60 becomes 55 on ArrowLeft.
    /// </summary>
    private const double KeyStep = 5.0;

    private ElementReference _container;
    private ElementReference _divider;
    private DotNetObjectReference<SplitPane>? _self;
    private IJSObjectReference? _module;

    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    [Parameter]
    public RenderFragment? First { get; set; }

    [Parameter]
    public RenderFragment? Second { get; set; }

    [Parameter]
    public double Position { get; set; } = 60;

    [Parameter]
    public EventCallback<double> PositionChanged { get; set; }

    [Parameter]
    public bool Vertical { get; set; }

    /// <summary>
    /// Truncates the same way aria-valuenow does, so 62.5 reads "62% and 38%". Invariant culture
    /// keeps the text the same in every locale.
    /// </summary>
    private string ValueText =>
        string.Create(CultureInfo.InvariantCulture, $"{(int)Position}% and {100 - (int)Position}%");

    [JSInvokable]
    public async Task OnSplitChanged(double position)
    {
        Position = position;
        await PositionChanged.InvokeAsync(position);
    }

    public async ValueTask DisposeAsync()
    {
        if (_module != null)
        {
            // A disconnect skips both detach and module disposal.
            try
            {
                await _module.InvokeVoidAsync("detach", _container);
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // Circuit went away — nothing to clean up.
            }
        }

        _self?.Dispose();
        GC.SuppressFinalize(this);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            _module = await JsRuntime.InvokeAsync<IJSObjectReference>(
                "import", "./_content/Synevan.Bible.App.UI/static/js/controls.js");
            _self = DotNetObjectReference.Create(this);
            // Vertical is passed to JS only here, at first render.
            await _module.InvokeVoidAsync("attachSplit", _container, _divider, _self, Vertical);
        }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        // Left and Up shrink First, and Right and Down grow it. Any other key gives null and
        // changes nothing.
        var newPosition = e.Key switch
        {
            "ArrowLeft" or "ArrowUp" => Position - KeyStep,
            "ArrowRight" or "ArrowDown" => Position + KeyStep,
            "Home" => 20.0,
            "End" => 80.0,
            _ => (double?)null
        };

        if (newPosition is double value)
        {
            // Kept within 20–80, the aria-valuemin and aria-valuemax bounds, so 78 plus a step
            // gives 80, not 83.
            await OnSplitChanged(Math.Clamp(value, 20.0, 80.0));
        }
    }
}
