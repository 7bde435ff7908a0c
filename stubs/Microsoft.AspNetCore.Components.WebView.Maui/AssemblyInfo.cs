// Stand-in for the package's XAML namespace mapping: BlazorWebView and RootComponent are used in
// MAUI's default XAML namespace without a prefix.
using Microsoft.Maui.Controls;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui", "Microsoft.AspNetCore.Components.WebView.Maui")]
