using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.Interfaces.Providers;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Extensions;
using Synevan.Bible.Services.Providers;

namespace Synevan.Bible.Tests.Support;

/// <summary>
/// The app's services joined as the program joins them (SettingProvider.Initialize, then the Register* chain), plus
/// what the platform adds: a file store in a temp folder, an IPlatformService, an in-memory localStorage behind
/// IJSRuntime, and the content server's sample files served by a message handler (no port).
/// One fixture per test; <see cref="AddTo"/> puts the same services into another collection (bUnit's ctx.Services).
/// </summary>
public sealed class ServiceFixture : IAsyncDisposable
{
    public const string BaseUrl = "http://127.0.0.1:5071/";

    /// <summary>The files of stubs/ContentServer/data, copied to the test output.</summary>
    public static string DataFolder { get; } = Path.Combine(AppContext.BaseDirectory, "data");

    private static readonly Lock Gate = new();

    private readonly ServiceProvider _provider;
    private AsyncServiceScope _scope;

    public ServiceFixture(PlatformType platform = PlatformType.MAUI)
    {
        Platform = new TestPlatform { Type = platform };
        _provider = AddTo(new ServiceCollection()).BuildServiceProvider(
            new ServiceProviderOptions { ValidateScopes = true, ValidateOnBuild = true });
        _scope = _provider.CreateAsyncScope();
    }

    public TestPlatform Platform { get; }

    public TestJSRuntime Js { get; } = new();

    /// <summary>The folder the file-backed IBibleStorageProvider writes under (its ".bibles" store).</summary>
    public string StoreFolder { get; } = Directory.CreateTempSubdirectory("synevan-tests-").FullName;

    /// <summary>Swapped served files, by path below the base URL; a null content serves 404.</summary>
    public ConcurrentDictionary<string, string?> Swapped { get; } = new();

    /// <summary>Paths whose requests time out, failing as HttpClient's own timeout does.</summary>
    public ConcurrentBag<string> TimesOut { get; } = [];

    /// <summary>Every request served, as "METHOD path".</summary>
    public ConcurrentQueue<string> Requests { get; } = new();

    public IServiceProvider Services => _scope.ServiceProvider;

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>Starts a new scope - a new visit of the app over the same device storage.</summary>
    public void NewScope()
    {
        // Some scoped services (MudBlazor's) dispose only asynchronously; the JS double answers at once.
        _scope.DisposeAsync().AsTask().GetAwaiter().GetResult();
        _scope = _provider.CreateAsyncScope();
    }

    public static string Read(string path) => File.ReadAllText(Path.Combine(DataFolder, path));

    public IServiceCollection AddTo(IServiceCollection services)
    {
        var settings = new Dictionary<string, string?>
        {
            ["rbaApi:Url"] = BaseUrl,
            ["BibleClientConfig:Collections:0:Id"] = "official",
            ["BibleClientConfig:Collections:0:Name"] = "Official",
            ["BibleClientConfig:Collections:0:ManifestUrl"] = BaseUrl + "manifest.json",
            ["BibleClientConfig:Collections:0:Access"] = "Public",
            ["BibleClientConfig:Collections:0:Priority"] = "10",
            ["BibleClientConfig:StoriesUrl"] = BaseUrl + "stories.json",
            ["BibleClientConfig:ArtworkUrl"] = BaseUrl + "artwork.json",
            ["BibleClientConfig:CollectionDataEndpoint"] = BaseUrl,
        };

        // SettingProvider is one static, which other tests also set: the chain is joined again until no test swapped
        // it meanwhile, then copied into the collection.
        IServiceCollection chain;
        lock (Gate)
        {
            IConfiguration configuration;
            do
            {
                configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
                SettingProvider.Initialize(configuration);
                chain = new ServiceCollection().AddLogging()
                    .RegisterConfig()
                    .RegisterAuthentication()
                    .RegisterHttpClients()
                    .RegisterInsights("rab", "App")
                    .RegisterServices();
            }
            while (SettingProvider.Configuration != configuration);
        }

        foreach (var service in chain)
        {
            services.Add(service);
        }

        services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => new ContentHandler(this)));
        services.AddSingleton<IPlatformService>(Platform);
        services.AddSingleton<IJSRuntime>(Js);
        services.TryAddScoped<NavigationManager, TestNavigationManager>();
        services.AddScoped<IBibleStorageProvider>(sp =>
            new BibleFileProvider(sp.GetRequiredService<ILogger<BibleFileProvider>>(), StoreFolder));
        return services;
    }

    public async ValueTask DisposeAsync()
    {
        await _scope.DisposeAsync();
        await _provider.DisposeAsync();
        Directory.Delete(StoreFolder, recursive: true);
    }

    public sealed class TestPlatform : IPlatformService
    {
        public PlatformType Type { get; set; }
    }

    private sealed class TestNavigationManager : NavigationManager
    {
        public TestNavigationManager() => Initialize("http://127.0.0.1/", "http://127.0.0.1/");
    }

    /// <summary>Serves the sample files with an ETag of their content (304 on If-None-Match), 404 when missing.</summary>
    private sealed class ContentHandler(ServiceFixture fixture) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var uri = request.RequestUri!;
            if (!uri.IsLoopback)
            {
                throw new HttpRequestException($"The tests call no outside address ({uri}).");
            }

            var path = Uri.UnescapeDataString(uri.AbsolutePath.TrimStart('/'));
            fixture.Requests.Enqueue($"{request.Method} {path}");
            if (fixture.TimesOut.Contains(path))
            {
                throw new TaskCanceledException("The request timed out.", new TimeoutException());
            }

            var file = Path.Combine(DataFolder, path);
            var text = fixture.Swapped.TryGetValue(path, out var swapped) ? swapped
                : File.Exists(file) ? File.ReadAllText(file) : null;

            var response = new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request };
            if (text is not null)
            {
                var tag = new EntityTagHeaderValue($"\"{Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)))[..16]}\"");
                response.StatusCode = request.Headers.IfNoneMatch.Contains(tag) ? HttpStatusCode.NotModified : HttpStatusCode.OK;
                response.Headers.ETag = tag;
                if (response.StatusCode == HttpStatusCode.OK && request.Method != HttpMethod.Head)
                {
                    response.Content = new StringContent(text, Encoding.UTF8, "application/json");
                }
            }

            return Task.FromResult(response);
        }
    }
}

/// <summary>
/// IJSRuntime with an in-memory localStorage for Blazored.LocalStorage (the identifiers it invokes); a module import
/// is answered with this runtime, and every other call with the default value.
/// </summary>
public sealed class TestJSRuntime : IJSRuntime, IJSObjectReference
{
    public ConcurrentDictionary<string, string> LocalStorage { get; } = new();

    /// <summary>When set, each call is answered after a yield, as a browser's script answers the circuit.</summary>
    public bool AnswersLater { get; set; }

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
        InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        var key = args is { Length: > 0 } ? args[0]?.ToString() ?? "" : "";
        object? result = identifier switch
        {
            "localStorage.getItem" => LocalStorage.GetValueOrDefault(key),
            "localStorage.setItem" => LocalStorage[key] = args![1]?.ToString() ?? "",
            "localStorage.removeItem" => LocalStorage.TryRemove(key, out _),
            "localStorage.clear" => Clear(),
            "localStorage.hasOwnProperty" => LocalStorage.ContainsKey(key),
            "localStorage.key" => LocalStorage.Keys.Order().ElementAtOrDefault(Convert.ToInt32(args![0])),
            "localStorage.length" => LocalStorage.Count,
            "eval" when key == "localStorage.length" => LocalStorage.Count,
            "eval" when key == "Object.keys(localStorage)" => LocalStorage.Keys.Order().ToList(),
            "import" => this,
            _ => null,
        };
        var answer = result is TValue value ? value : default!;
        return AnswersLater ? Later(answer) : new(answer);
    }

    private static async ValueTask<TValue> Later<TValue>(TValue answer)
    {
        await Task.Yield();
        return answer;
    }

    public ValueTask DisposeAsync() => default;

    private bool Clear()
    {
        LocalStorage.Clear();
        return true;
    }
}
