// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView: a plain MAUI View that
// keeps the host page and root components; it renders nothing (stubs/WebViewHost does that part).
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    public string? HostPage { get; set; }

    public ObservableCollection<RootComponent> RootComponents { get; } = [];
}
