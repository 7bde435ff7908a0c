using System.Net;
using System.Net.Http;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.Extensions.Logging;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.Interfaces.Providers;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.Services.Catalogue
{
    /// <summary>
	/// Downloads collection manifests: on the web in the browser's no-cache mode (the browser revalidates using the validators it
	/// already holds), and revalidating a saved copy with its ETag. Only the manifest and its check time are kept; no media is stored
	/// by this client.
	/// </summary>
    public sealed class CollectionClient: ICollectionClient
    {
        // Above this age the saved manifest is re-requested; below it the saved copy is used silently.
        private static readonly TimeSpan MaxAge=TimeSpan.FromHours(24);
        private static readonly TimeSpan RequestTimeout=TimeSpan.FromSeconds(30);
        private const string StorageGroup="catalogue";

        /// <summary>
        /// The name callers should use when resolving this client's <see cref="HttpClient"/>.
        /// </summary>
        public const string HttpClientName="collections";

        private readonly ILogger<CollectionClient> _logger;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IBibleStorageProvider _storage;
        private readonly IPlatformService _platform;

        public CollectionClient(ILogger<CollectionClient> logger,IHttpClientFactory httpClientFactory,IBibleStorageProvider storage,IPlatformService platform)
        {
            _logger=logger;
            _httpClientFactory=httpClientFactory;
            _storage=storage;
            _platform=platform;
        }

        /// <remarks>
        /// A saved manifest younger than 24 hours is returned without a request unless <paramref name="forceRefresh"/> is set.
        /// Otherwise the manifest is requested with the browser's no-cache mode, so on the web the browser revalidates what it holds
        /// using the <c>ETag</c>/<c>Last-Modified</c> validators it already has. <c>If-None-Match</c> with the saved ETag is added
        /// only outside the <see cref="PlatformType.MAUI"/> host.
        /// 
        /// No media is stored here.
        /// 
        /// A 304 Not Modified counts as a success. On failure the saved manifest, if any, is returned marked as stale.
        /// </remarks>
        public async Task<CollectionLoadResult> LoadAsync(CollectionDescriptor collection,bool forceRefresh,CancellationToken cancellationToken=default)
        {
            ArgumentNullException.ThrowIfNull(collection);

            string? cachedJson=await _storage.Get(StorageGroup,ManifestKey(collection));
            CacheMeta meta=ReadMeta(await _storage.Get(StorageGroup,MetaKey(collection)));
            CollectionManifest? cached=TryParse(cachedJson);

            // An unreadable or empty saved manifest counts as absent, forcing a request. Missing
            // meta has CheckedAt at MinValue, so its age always exceeds MaxAge.
            if(cached!=null&&!forceRefresh&&DateTimeOffset.UtcNow-meta.CheckedAt<MaxAge)
            {
                _logger.LogDebug("{Collection}: using the saved manifest (checked {Checked:u})",collection.Id,meta.CheckedAt);
                return new CollectionLoadResult(collection,cached,false,null);
            }

            try
            {
                // The linked source adds the 30-second deadline without altering the caller's
                // token; the two cancellations are told apart below by checking only the caller's
                // token.
                using var deadline=CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                deadline.CancelAfter(RequestTimeout);

                using var request=new HttpRequestMessage(HttpMethod.Get,collection.ManifestUrl);

                // On web, make the browser revalidate with the server instead of serving a cached manifest. No effect on native.
                request.SetBrowserRequestCache(BrowserRequestCache.NoCache);

                // Revalidate the saved copy with its ETag.
                if(_platform.Type!=PlatformType.MAUI&&cached!=null&&!string.IsNullOrEmpty(meta.ETag))
                {
                    // Sent only when a usable saved copy exists, since a 304 with nothing saved
                    // could not be answered.
                    request.Headers.TryAddWithoutValidation("If-None-Match",meta.ETag!);
                }

                using var client=_httpClientFactory.CreateClient(HttpClientName);
                using HttpResponseMessage response=await client.SendAsync(request,HttpCompletionOption.ResponseContentRead,deadline.Token);

                // A 304 without a saved copy falls through to EnsureSuccessStatusCode, which
                // throws and is handled as a failure.
                if(response.StatusCode==HttpStatusCode.NotModified&&cached!=null)
                {
                    // The saved ETag is kept and the check time renewed, so the fresh window
                    // restarts for another 24 hours.
                    await SaveMetaAsync(collection,meta.ETag);
                    return new CollectionLoadResult(collection,cached,false,null);
                }

                response.EnsureSuccessStatusCode();

                string json=await response.Content.ReadAsStringAsync(deadline.Token);
                // A body that parses but lists no bibles is treated as unreadable, so it never
                // overwrites a good saved copy.
                CollectionManifest manifest=TryParse(json)??throw new JsonException("The manifest could not be read.");

                // The manifest is saved before the meta; if the meta save does not happen, the old
                // check time makes the next load request again.
                await _storage.Save(StorageGroup,ManifestKey(collection),json);
                // A response without an ETag stores null, which stops If-None-Match from being
                // sent next time.
                await SaveMetaAsync(collection,response.Headers.ETag?.Tag);

                _logger.LogInformation("{Collection}: loaded {Count} translations",collection.Id,manifest.AllBibles.Count);
                return new CollectionLoadResult(collection,manifest,false,null);
            }
            catch(OperationCanceledException) when(cancellationToken.IsCancellationRequested)
            {
                throw;
            }
            catch(Exception ex) when(ex is HttpRequestException or JsonException or OperationCanceledException)
            {
                if(collection.Optional)
                {
                    _logger.LogDebug("{Collection}: not reachable ({Reason})",collection.Id,ex.Message);
                }
                else
                {
                    _logger.LogWarning(ex,"{Collection}: could not be loaded",collection.Id);
                }

                // With a saved copy the result carries it marked stale, so the catalogue keeps
                // showing it; without one the collection is reported with no manifest.
                return cached!=null
                    ? new CollectionLoadResult(collection,cached,true,ex.Message)
                    : new CollectionLoadResult(collection,null,false,ex.Message);
            }
        }

        private static string ManifestKey(CollectionDescriptor collection)=>"manifest-"+collection.Id;
        private static string MetaKey(CollectionDescriptor collection)=>"meta-"+collection.Id;

        private static CacheMeta ReadMeta(string? json)
        {
            if(string.IsNullOrWhiteSpace(json))
            {
                // MinValue as the check time makes any saved manifest count as expired.
                return new CacheMeta(null,DateTimeOffset.MinValue);
            }

            try
            {
                // Unreadable meta is handled like missing meta rather than failing the load.
                return JsonSerializer.Deserialize<CacheMeta>(json)??new CacheMeta(null,DateTimeOffset.MinValue);
            }
            catch(JsonException)
            {
                return new CacheMeta(null,DateTimeOffset.MinValue);
            }
        }

        private static CollectionManifest? TryParse(string? json)
        {
            if(string.IsNullOrWhiteSpace(json))
            {
                return null;
            }

            try
            {
                CollectionManifest? manifest=JsonSerializer.Deserialize<CollectionManifest>(json);
                // A manifest with a missing or empty AllBibles list is rejected, so an empty list
                // never counts as a usable manifest.
                return manifest!=null&&manifest.AllBibles is { Count: > 0 }?manifest:null;
            }
            catch(JsonException)
            {
                return null;
            }
        }

        private async Task SaveMetaAsync(CollectionDescriptor collection,string? etag)
        {
            // The check time is stored in UTC to match the UtcNow comparison in LoadAsync.
            var meta=new CacheMeta(etag,DateTimeOffset.UtcNow);
            await _storage.Save(StorageGroup,MetaKey(collection),JsonSerializer.Serialize(meta));
        }

        private sealed record CacheMeta(string? ETag,DateTimeOffset CheckedAt);
    }
}
