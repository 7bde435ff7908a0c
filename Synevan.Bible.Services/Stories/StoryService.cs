using System.Collections.Frozen;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Synevan.Bible.DataObjects.Configs;
using Synevan.Bible.DataObjects.Stories;
using Synevan.Bible.Interfaces.Providers;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Catalogue;

namespace Synevan.Bible.Services.Stories;

/// <summary>
/// Produces <see cref="IStoryService"/> - the stories file, fetched from the source the
/// editors use and cached for a day, falling back to the store.
/// </summary>
public sealed class StoryService(
    IHttpClientFactory httpClientFactory,
    IBibleStorageProvider storage,
    IOptions<BibleClientConfig> options,
    ILogger<StoryService> logger)
    : IStoryService, IDisposable
{
    /// <summary>
    /// Both the stories and the record of when they were checked are kept under this one group, so
    /// the two keys below must stay distinct within it.
    /// </summary>
    private const string StorageGroup = "home";
    private const string StoriesKey = "stories";
    private const string MetaKey = "stories-meta";

    private static readonly TimeSpan MaxAge = TimeSpan.FromHours(24);
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(20);

    /// <summary>
    /// One caller at a time, so concurrent first calls share one fetch rather than each fetching
    /// and saving the file.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private IReadOnlyList<Story>? _held;

    /// <inheritdoc/>
    public async Task<IReadOnlyList<Story>> GetAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Once read, the list is kept for the life of the service; a day passing while the
            // page stays open does not refetch.
            if (_held is not null)
                return _held;

            DateTimeOffset checkedAt = ReadCheckedAt(await storage.Get(StorageGroup, MetaKey));
            // A missing or unreadable record reads as MinValue, so the first call on a device
            // always counts as stale. Checked 23 hours ago counts as fresh; 25 hours ago does not.
            bool fresh = DateTimeOffset.UtcNow - checkedAt < MaxAge;

            // A missing or relative StoriesUrl skips the fetch and goes straight to the stored
            // copy, even when it is stale.
            if (!fresh && Uri.TryCreate(options.Value.StoriesUrl, UriKind.Absolute, out Uri? url))
            {
                try
                {
                    _held = await FetchAsync(url, cancellationToken);
                    return _held;
                }
                catch (Exception ex)
                    when ((ex is HttpRequestException or JsonException or TaskCanceledException)
                          && !cancellationToken.IsCancellationRequested)
                {
                    // Only network, parse and timeout failures fall back to the stored copy; any
                    // other exception, and a cancellation the caller asked for, escapes to the caller.
                    logger.LogInformation("Stories: cannot refresh ({Message}) - using the stored copy", ex.Message);
                }
            }

            string? stored = await storage.Get(StorageGroup, StoriesKey);
            // The stored copy was read from StoriesUrl, so its picture addresses resolve against it.
            Uri.TryCreate(options.Value.StoriesUrl, UriKind.Absolute, out Uri? fileUrl);
            // With no stored copy either, this throws, so a first visit with no connection fails
            // rather than showing an empty list.
            _held = StoryList.Read(stored, fileUrl)
                ?? throw new JsonException("The stories file could not be read.");
            return _held;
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
    /// Reads when the file was last checked, or "never" when there is no record.
    /// </summary>
    /// <param name="json">The stored record, if any.</param>
    /// <returns>When the file was last checked.</returns>
    internal static DateTimeOffset ReadCheckedAt(string? json)
    {
        try
        {
            // A record that parses to null also reads as "never", so a damaged record forces a
            // refetch instead of failing.
            return string.IsNullOrWhiteSpace(json)
                ? DateTimeOffset.MinValue
                : JsonSerializer.Deserialize<CacheMeta>(json)?.CheckedAt ?? DateTimeOffset.MinValue;
        }
        catch (JsonException)
        {
            return DateTimeOffset.MinValue;
        }
    }

    /// <summary>
    /// Fetches the stories from the source the editors use, bypassing the browser's own
    /// cache so a republished file is seen, and stores what it reads.
    /// </summary>
    /// <param name="url">Where the stories are.</param>
    /// <param name="cancellationToken">Token used to cancel the operation.</param>
    /// <returns>The stories that are there.</returns>
    private async Task<IReadOnlyList<Story>> FetchAsync(Uri url, CancellationToken cancellationToken)
    {
        using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The linked source ends the request at 20 seconds or when the caller cancels, whichever
        // comes first; both surface as TaskCanceledException.
        timeout.CancelAfter(RequestTimeout);

        using HttpRequestMessage request = new(HttpMethod.Get, url);
        request.SetBrowserRequestCache(BrowserRequestCache.NoCache);

        using HttpClient client = httpClientFactory.CreateClient(CollectionClient.HttpClientName);
        using HttpResponseMessage response = await client.SendAsync(
            request, HttpCompletionOption.ResponseContentRead, timeout.Token);
        // A non-success status throws HttpRequestException, which the caller treats as a reason to
        // use the stored copy.
        response.EnsureSuccessStatusCode();

        string json = await response.Content.ReadAsStringAsync(timeout.Token);
        // Parsing comes before saving, so a file that cannot be read never replaces a good stored
        // copy.
        IReadOnlyList<Story> stories = StoryList.Read(json, url)
            ?? throw new JsonException("The stories file could not be read.");

        await storage.Save(StorageGroup, StoriesKey, json);
        // The check time is written only after the stories are saved; should the save fail, the
        // old time stays and the next load tries again.
        await storage.Save(StorageGroup, MetaKey,
            JsonSerializer.Serialize(new CacheMeta(DateTimeOffset.UtcNow)));

        logger.LogInformation("Stories: loaded {Count}", stories.Count);
        return stories;
    }

    /// <summary>
    /// Records when the stories file was last checked.
    /// </summary>
    /// <param name="CheckedAt">When it was checked.</param>
    internal sealed record CacheMeta(DateTimeOffset CheckedAt);
}
