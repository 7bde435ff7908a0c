using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.Interfaces.Providers;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Extensions;
using Synevan.Bible.Services.Providers;

namespace Synevan.Bible.Tests.Services;

public sealed class ContainerTests : IDisposable
{
    private readonly string _dataFolder = Directory.CreateTempSubdirectory("synevan-container-").FullName;

    public void Dispose() => Directory.Delete(_dataFolder, recursive: true);

    [Fact]
    public async Task EveryRegisteredServiceResolvesInAScope()
    {
        SettingProvider.Initialize(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["rbaApi:Url"] = "http://127.0.0.1:9/",
                ["BibleClientConfig:StoriesUrl"] = "http://127.0.0.1:9/stories.json",
                ["BibleClientConfig:ArtworkUrl"] = "http://127.0.0.1:9/artwork.json",
                ["BibleClientConfig:CollectionDataEndpoint"] = "http://127.0.0.1:9/",
            })
            .Build());

        var services = new ServiceCollection().AddLogging();
        services.RegisterConfig()
            .RegisterAuthentication()
            .RegisterHttpClients()
            .RegisterInsights("rab", "App")
            .RegisterServices();

        // What the platform and the Blazor host add.
        services.AddSingleton<IPlatformService, TestPlatform>();
        services.AddScoped<IBibleStorageProvider>(sp =>
            new BibleFileProvider(sp.GetRequiredService<ILogger<BibleFileProvider>>(), _dataFolder));
        services.AddScoped<IJSRuntime, TestJSRuntime>();
        services.AddScoped<NavigationManager, TestNavigationManager>();

        await using var provider = services.BuildServiceProvider(
            new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
        await using var scope = provider.CreateAsyncScope();

        foreach (var type in services.Select(d => d.ServiceType).Where(t => !t.ContainsGenericParameters).Distinct())
        {
            Assert.NotNull(scope.ServiceProvider.GetService(type));
        }

        // Every service a page may inject; the bible file service has no implementation, and no
        // page that injects it is shown.
        foreach (var type in typeof(IBibleService).Assembly.GetExportedTypes()
                     .Where(t => t.IsInterface && t != typeof(IBibleFileService)))
        {
            Assert.NotNull(scope.ServiceProvider.GetService(type));
        }
    }

    private sealed class TestPlatform : IPlatformService
    {
        public PlatformType Type => PlatformType.MAUI;
    }

    /// <summary>No script runs in the tests; every call answers the default.</summary>
    private sealed class TestJSRuntime : IJSRuntime
    {
        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) => default;

        public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args) => default;
    }

    private sealed class TestNavigationManager : NavigationManager
    {
        public TestNavigationManager() => Initialize("http://127.0.0.1/", "http://127.0.0.1/");
    }
}
