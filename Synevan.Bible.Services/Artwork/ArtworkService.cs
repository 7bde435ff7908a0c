using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Synevan.Bible.DataObjects.Artwork;
using Synevan.Bible.DataObjects.Configs;
using Synevan.Bible.Interfaces.Providers;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Catalogue;
using Synevan.Bible.Services.Stories;

namespace Synevan.Bible.Services.Artwork;

/// <summary>
/// Produces <see cref="IArtworkService"/> - the artwork file, fetched from
/// <see cref="BibleClientConfig.ArtworkUrl"/> and kept for a day as the stories are (with
/// <see cref="StoryService"/>'s record of when it was checked), falling back to the store, and to
/// no artwork at all rather than null or an error.
/// </summary>
public sealed class ArtworkService(
    IHttpClientFactory httpClientFactory,
    IBibleStorageProvider storage,
    IOptions<BibleClientConfig> options,
    ILogger<ArtworkService> logger)
    : IArtworkService, IDisposable
{
    private const string StorageGroup = "home";
    private const string ArtworkKey = "artwork";
    private const string MetaKey = "artwork-meta";

    private static readonly TimeSpan MaxAge = TimeSpan.FromHours(24);
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(20);

    private readonly SemaphoreSlim _gate = new(1, 1);
    private ArtworkIndex? _held;

    /// <inheritdoc/>
    public async Task<ArtworkIndex> GetAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            if (_held is not null)
                return _held;

            // Locations in the file are resolved against its own address, so without an absolute
            // ArtworkUrl neither a fetched nor a stored file can be used.
            if (!Uri.TryCreate(options.Value.ArtworkUrl, UriKind.Absolute, out Uri? url))
                return ArtworkIndex.Empty;

            DateTimeOffset checkedAt = StoryService.ReadCheckedAt(await storage.Get(StorageGroup, MetaKey));
            if (DateTimeOffset.UtcNow - checkedAt >= MaxAge)
            {
                try
                {
                    _held = await FetchAsync(url, cancellationToken);
                    if (_held is not null)
                        return _held;
                }
                catch (Exception ex) when ((ex is HttpRequestException or TaskCanceledException)
                                           && !cancellationToken.IsCancellationRequested)
                {
                    logger.LogInformation("Artwork: cannot refresh ({Message}) - using the stored copy", ex.Message);
                }
            }

            // Nothing stored, or nothing readable, is no artwork; it is not held, so a later call
            // tries again.
            _held = ArtworkList.Read(await storage.Get(StorageGroup, ArtworkKey), url);
            return _held ?? ArtworkIndex.Empty;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        _gate.Dispose();
    }

    /// <summary>
    /// Fetches the artwork file and stores it when it can be read.
    /// </summary>
    /// <returns>The artwork, or null when the file cannot be read.</returns>
    private async Task<ArtworkIndex?> FetchAsync(Uri url, CancellationToken cancellationToken)
    {
        using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        timeout.CancelAfter(RequestTimeout);

        using HttpRequestMessage request = new(HttpMethod.Get, url);
        request.SetBrowserRequestCache(BrowserRequestCache.NoCache);

        using HttpClient client = httpClientFactory.CreateClient(CollectionClient.HttpClientName);
        using HttpResponseMessage response = await client.SendAsync(
            request, HttpCompletionOption.ResponseContentRead, timeout.Token);
        response.EnsureSuccessStatusCode();

        string json = await response.Content.ReadAsStringAsync(timeout.Token);
        // A file that cannot be read never replaces a good stored copy.
        ArtworkIndex? artwork = ArtworkList.Read(json, url);
        if (artwork is null)
        {
            logger.LogWarning("Artwork: {Url} could not be read", url);
            return null;
        }

        await storage.Save(StorageGroup, ArtworkKey, json);
        await storage.Save(StorageGroup, MetaKey, JsonSerializer.Serialize(new StoryService.CacheMeta(DateTimeOffset.UtcNow)));
        return artwork;
    }
}
