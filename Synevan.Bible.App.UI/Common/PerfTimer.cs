/*
 * Forwards begin and end markers for a named step to browser JavaScript timing calls, but only
 * when the browser side reports timing as on. That flag is asked once and kept in static state
 * shared by both calls.
 */
using Microsoft.JSInterop;

namespace Synevan.Bible.App.UI.Common;

public static class PerfTimer
{
    private static bool? _on;

    public static async ValueTask BeginAsync(IJSRuntime js, string step)
    {
        if (await IsOnAsync(js))
        {
            await js.InvokeVoidAsync("rbaPerf.begin", step);
        }
    }

    public static async ValueTask EndAsync(IJSRuntime js, string step)
    {
        if (await IsOnAsync(js))
        {
            await js.InvokeVoidAsync("rbaPerf.end", step);
        }
    }

    private static async ValueTask<bool> IsOnAsync(IJSRuntime js)
    {
        if (_on.HasValue)
        {
            return _on.Value;
        }

        try
        {
            _on = await js.InvokeAsync<bool>("rbaPerf.isOn");
        }
        catch (JSException)
        {
            // A failed query caches false, so it is never asked again.
            _on = false;
        }

        return _on.Value;
    }
}
