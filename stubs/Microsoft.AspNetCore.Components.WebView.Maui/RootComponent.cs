// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui.RootComponent: the component type to
// render at a selector of the host page.
namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class RootComponent
{
    public string? Selector { get; set; }

    public Type? ComponentType { get; set; }
}
