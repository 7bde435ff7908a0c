/*
 * Tests that the MAUI app builds its host and windows off a device. A static constructor installs
 * an inline dispatcher before any test runs, so bound values update on the calling thread. The
 * first test resolves the app, the platform type, the one configured collection and every exported
 * service interface, tolerating only failures that need a device. The second creates two windows
 * and checks the title bar, that each window has its own page, and the BlazorWebView's host page
 * and root component.
 */
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Hosting;
using Synevan.Bible.App;
using Synevan.Bible.App.UI;
using Synevan.Bible.DataObjects.Configs;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.Tests.App;

/// <summary>MauiProgram sets the static SettingProvider, so these run apart from the other tests.</summary>
[CollectionDefinition(nameof(MauiAppTests), DisableParallelization = true)]
[Collection(nameof(MauiAppTests))]
public class MauiAppTests
{
    // Off a device MAUI has no dispatcher; bound values (the title bar's) need one.
    static MauiAppTests() => DispatcherProvider.SetCurrent(new InlineDispatcher());

    [Fact]
    public void TheAppStartsWithItsSettingsAndTheServicesThatNeedNoDevice()
    {
        using var app = MauiProgram.CreateMauiApp();
        using var scope = app.Services.CreateScope();

        Assert.IsType<Synevan.Bible.App.App>(app.Services.GetRequiredService<IApplication>());
        Assert.Equal(PlatformType.MAUI, scope.ServiceProvider.GetRequiredService<IPlatformService>().Type);
        var collection = Assert.Single(scope.ServiceProvider.GetRequiredService<IOptions<BibleClientConfig>>().Value.Collections);
        Assert.Equal(("official", "http://127.0.0.1:5071/manifest.json"), (collection.Id, collection.ManifestUrl));

        // Every service a page may inject resolves, or fails only on MAUI's file system (device only).
        var resolved = 0;
        // Every exported interface in the assembly that declares IPlatformService is tried, except
        // IBibleFileService.
        foreach (var type in typeof(IPlatformService).Assembly.GetExportedTypes().Where(t => t.IsInterface && t != typeof(IBibleFileService)))
        {
            try
            {
                // GetService returns null for an unregistered interface, so NotNull fails the
                // test. That assertion failure is not swallowed, because only exceptions that
                // NeedsTheDevice accepts are caught.
                Assert.NotNull(scope.ServiceProvider.GetService(type));
                resolved++;
            }
            catch (Exception e) when (NeedsTheDevice(e))
            {
            }
        }
        // At least five services must resolve, so a run where nearly everything falls into the
        // device-only catch still fails.
        Assert.True(resolved >= 5, $"{resolved} services resolved");
    }

    [Fact]
    public void EachWindowGetsTheTitleBarAndItsOwnMainPageShowingMainAtApp()
    {
        using var app = MauiProgram.CreateMauiApp();
        var application = app.Services.GetRequiredService<IApplication>();
        // Both windows come from the same activation state; the NotSame check below shows the page
        // is still not shared between them.
        var state = new ActivationState(new MauiContext(app.Services));

        var window = Assert.IsType<Window>(application.CreateWindow(state));
        var other = Assert.IsType<Window>(application.CreateWindow(state));

        var titleBar = Assert.IsType<TitleBar>(window.TitleBar);
        Assert.Equal(("Synevan Bible", "Synevan Bible App", "v1.0"), (window.Title, titleBar.Title, titleBar.Subtitle));
        Assert.Equal(Color.FromArgb("#F54E5E"), titleBar.BackgroundColor);
        Assert.NotSame(window.Page, other.Page);
        var webView = Assert.IsType<BlazorWebView>(Assert.IsType<MainPage>(window.Page).Content);
        Assert.Equal("wwwroot/index.html", webView.HostPage);
        var root = Assert.Single(webView.RootComponents);
        Assert.Equal(("app", typeof(Main)), (root.Selector, root.ComponentType));
    }

    // MAUI's (internal) NotImplementedInReferenceAssemblyException: the member works only on a device.
    private static bool NeedsTheDevice(Exception? e) =>
        e is not null && (e.GetType().Name == "NotImplementedInReferenceAssemblyException" || NeedsTheDevice(e.InnerException));

    /// <summary>
    /// Runs each dispatched action at once on the calling thread and acts as its own provider.
    /// Delayed dispatch is refused by returning false, and creating a timer throws.
    /// </summary>
    private sealed class InlineDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => false;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action) => false;

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();

        public IDispatcher? GetForCurrentThread() => this;
    }
}
