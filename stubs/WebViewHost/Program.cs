// Stand-in for the BlazorWebView of MainPage: an ASP.NET Core app on 127.0.0.1 that sets up
// the same services as MauiProgram (over a local data folder instead of the device's) and renders
// Synevan.Bible.App.UI.Main at <app> with interactive server rendering, in HostPage.razor.
// Start: dotnet run --project stubs/WebViewHost [--urls http://127.0.0.1:PORT] [--DataFolder DIR]
using Microsoft.Maui.Storage;
using Synevan.Bible.App;
using Synevan.Bible.App.Extensions;
using Synevan.Bible.App.UI;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.Services.Extensions;
using Synevan.Stubs.WebViewHost;

// The settings and static web assets are read beside the built host, wherever it is started from.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    builder.WebHost.UseUrls("http://127.0.0.1:5070");
}
// Serves the library's and MudBlazor's _content/ files from the build output in any environment.
builder.WebHost.UseStaticWebAssets();

var dataFolder = builder.Configuration["DataFolder"] ?? Path.Combine(builder.Environment.ContentRootPath, ".data");
builder.Services.AddSingleton<IFileSystem>(new LocalFileSystem(dataFolder));

SettingProvider.Initialize(builder.Configuration);
AppVersion.Initialize(typeof(App).Assembly);
builder.Services
    .RegisterConfig()
    .RegisterAuthentication()
    .RegisterHttpClients()
    .RegisterInsights("rab", nameof(App))
    .RegisterServices()
    .RegisterPlatformServices();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
// Every route of the library answers with the host page; Main's router then shows the screen.
app.MapRazorComponents<HostPage>()
    .AddAdditionalAssemblies(typeof(Main).Assembly)
    .AddInteractiveServerRenderMode();
app.Run();
