using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Configs;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.Services.Catalogue
{
    /// <summary>
	/// Owns the catalogue lifecycle: loads every collection, builds the normalized view and announces changes. The view publishes only
	/// what it has built; the last one stays in place until the next finishes.
	/// </summary>
    public sealed class CatalogueService: ICatalogueService, IDisposable
    {
        private readonly ILogger<CatalogueService> _logger;
        private readonly ICollectionClient _collectionClient;
        private readonly IPlatformService _platform;
        private readonly IOptions<BibleClientConfig> _options;
        private readonly SemaphoreSlim _gate;

        public CatalogueService(ILogger<CatalogueService> logger, ICollectionClient client, IPlatformService platform, IOptions<BibleClientConfig> options)
        {
            _logger=logger;
            _collectionClient=client;
            _platform=platform;
            _options=options;
            _gate=new SemaphoreSlim(1,1);
            Current=BibleCatalogue.Empty;
        }

        public event EventHandler? Changed;
        /// <summary>
        /// The last built view. Consumers react to <see cref="Changed"/> rather than polling; a reader that arrives early finds an
        /// empty catalogue and the same announcement later.
        /// </summary>
        public BibleCatalogue Current { get; private set; }

        /// <summary>
        /// Loads the catalogue, using saved manifests where they are still fresh. Safe to call more than once: a second call while a
        /// load runs waits for it before starting its own.
        /// </summary>
        public Task<BibleCatalogue> LoadAsync(CancellationToken cancellationToken=default)=>BuildAsync(false,cancellationToken);
        /// <summary>
		/// Fetches every collection again, even where a saved manifest is still fresh, and publishes the result when they answer.
		/// </summary>
        public Task<BibleCatalogue> RefreshAsync(CancellationToken cancellationToken=default)=>BuildAsync(true,cancellationToken);

        public void Dispose()
        {
            _gate.Dispose();
        }

        private async Task<BibleCatalogue> BuildAsync(bool forceRefresh,CancellationToken cancellationToken)
        {
            // A single-slot gate serialises loads, so two builds never race to set Current and
            // raise Changed out of order. Waiting honours the token, and a cancelled wait skips
            // the try and so never releases a slot it does not hold.
            await _gate.WaitAsync(cancellationToken);
            try
            {
                // All collections load in parallel; LoadOneAsync turns any non-cancellation
                // failure into a result, so WhenAll faults only when the caller cancels.
                CollectionLoadResult[] loads=await Task.WhenAll(Collections().Select(c=>LoadOneAsync(c,forceRefresh,cancellationToken)));

                BibleCatalogue built=CatalogueBuilder.Build(loads,new CatalogueOptions
                {
                    Host=_platform.Type==PlatformType.MAUI?HostKind.App:HostKind.Web,
                    HideNonCommercial=_options.Value.HideNonCommercial
                });

                _logger.LogInformation(
                    "Catalogue: {Translations} translations from {Collections} collection(s), {Skipped} skipped",
                    built.Translations.Count,built.Collections.Count(c=>c.IsAvailable),built.Skipped.Count);
                foreach(SkippedTranslation s in built.Skipped)
                    {
                    _logger.LogDebug("Catalogue: skipped {Key}: {Reason}",s.Key,s.Reason);
                }

                // Current is replaced only after a full build, so a failed or cancelled load
                // leaves the previous view in place.
                Current=built;
                // Raised while the gate is still held; a handler that awaits LoadAsync or
                // RefreshAsync from here would wait on the gate behind this build.
                Changed?.Invoke(this,EventArgs.Empty);
                return built;
            }
            finally
            {
                _gate.Release();
            }
        }

        private async Task<CollectionLoadResult> LoadOneAsync(CollectionDescriptor collection,bool forceRefresh,CancellationToken cancellationToken)
        {
            try
            {
                return await _collectionClient.LoadAsync(collection,forceRefresh,cancellationToken);
            }
            catch(OperationCanceledException) when(cancellationToken.IsCancellationRequested)
            {
                throw;
            }
            catch(Exception ex)
            {
                // LoadAsync reports failures inside the result; this catch is for a client that does not, so one broken
                // collection never takes the rest of the catalogue down.
                _logger.LogError(ex,"{Collection}: loading failed",collection.Id);
                // No manifest and not stale: the builder sees the collection as unavailable, with
                // the message as the reason.
                return new CollectionLoadResult(collection,null,false,ex.Message);
            }
        }

        /// <summary>
		/// The configured collections, or the official repository when none are configured. Deduplicated by id, ignoring case, so a
		/// collection configured twice is loaded once.
		/// </summary>
        private CollectionDescriptor[] Collections()
        {
            // Entries without an id or manifest URL are dropped before grouping. For duplicates
            // the first configured entry wins, so "Main" then "main" keeps "Main" and its URL.
            CollectionDescriptor[] configured=
                [.. _options.Value.Collections
                    .Where(c=>!string.IsNullOrWhiteSpace(c.Id)&&!string.IsNullOrWhiteSpace(c.ManifestUrl))
                    .GroupBy(c=>c.Id,StringComparer.OrdinalIgnoreCase)
                    .Select(g=>g.First())];

            // An empty or fully invalid configuration falls back to the official collection, so
            // the catalogue never loads zero collections.
            return configured.Length==0?[CollectionDescriptor.Official]:configured;
        }
    }
}
