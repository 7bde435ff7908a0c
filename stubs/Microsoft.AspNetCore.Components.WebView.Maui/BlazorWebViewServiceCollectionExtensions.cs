// Stand-in for the package's AddMauiBlazorWebView: adds the component webview services (navigation,
// JS runtime) from Microsoft.AspNetCore.Components.WebView; the stand-in view needs nothing more.
namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) => services.AddBlazorWebView();
}
