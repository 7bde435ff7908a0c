using System.Text.Json;
using Microsoft.Extensions.Logging;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Packs;
using Synevan.Bible.DataObjects.Search;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Catalogue;

namespace Synevan.Bible.Services.Search;

/// <summary>
/// Produces <see cref="ISearchService"/> - finds the verses of a translation that hold
/// the words searched for.
/// </summary>
public sealed class SearchService(
    IPackService packs,
    TranslationStore store,
    IHttpClientFactory httpClientFactory,
    ILogger<SearchService> logger)
    : ISearchService, IDisposable
{
    /// <summary>
    /// Serialises searches because the two cached indexes below are read and replaced without any
    /// other locking.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    private string? _indexKey;
    private SearchIndex? _index;
    private string? _bookKey;
    private SearchIndex? _bookIndex;

    /// <inheritdoc/>
    public void Dispose()
    {
        _gate.Dispose();
    }

    /// <inheritdoc/>
    public async Task<SearchScope> GetScopeAsync(CatalogueTranslation translation, string? book)
    {
        ArgumentNullException.ThrowIfNull(translation);

        // Any installed pack lets every book be searched; without one, a single book can be
        // searched only when one is named.
        if (await packs.GetInfoAsync(translation) is not null)
            return SearchScope.Bible;

        return string.IsNullOrWhiteSpace(book) ? SearchScope.None : SearchScope.Book;
    }

    /// <inheritdoc/>
    public async Task<SearchResult> SearchAsync(CatalogueTranslation translation, string query, string? book,
        bool onlyBook, int max, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(translation);

        // Lower-cased so it compares equal to the codes the indexes store.
        string? code = string.IsNullOrWhiteSpace(book) ? null : book.ToLowerInvariant();
        SearchScope scope = await GetScopeAsync(translation, code);

        if (scope == SearchScope.None)
            return SearchResult.Empty(SearchScope.None);

        IReadOnlyList<string> terms = SearchText.Terms(query);
        // A query with no terms returns no hits, but still reports the scope the search would have
        // had.
        if (terms.Count == 0)
            return SearchResult.Empty(onlyBook && code is not null ? SearchScope.Book : scope);

        await _gate.WaitAsync(cancellationToken);

        try
        {
            SearchIndex index;
            // In the all-books case code may be null; the filter applies only when a book is named
            // and onlyBook is set.
            if (scope == SearchScope.Bible)
            {
                SearchIndex? whole = await WholeIndexAsync(translation);
                if (whole is null)
                    return SearchResult.Empty(scope, "The search index could not be made from the books on this device.");
                index = whole;

                // Only the one book is taken from the whole index by the filter below.
                if (onlyBook && code is not null)
                    scope = SearchScope.Book;
            }
            else
            {
                // code is not null here: Book scope is only returned when a book was named.
                SearchIndex? one = await BookIndexAsync(translation, code!, cancellationToken);
                if (one is null)
                    return SearchResult.Empty(scope, "This book could not be read. Check your connection and try again.");
                index = one;
            }

            // Reading or building the index takes no token, so a cancel during that work is only
            // seen here.
            cancellationToken.ThrowIfCancellationRequested();

            List<SearchHit> hits = [];
            int total = 0;

            foreach (IndexedVerse verse in index.Verses)
            {
                // The index is the translation's, so one book is taken out here.
                if (scope == SearchScope.Book && verse.Book != code)
                    continue;

                if (!SearchText.Matches(verse.Normalised, terms))
                    continue;

                // total counts every match; only the first max are kept as hits, in reading order.
                // With max 0 the count is still given but no hits.
                total++;

                if (hits.Count < max)
                    hits.Add(new SearchHit(verse.Book, verse.Chapter, verse.Verse, verse.Text,
                        SearchText.Marks(verse.Text, terms)));
            }

            return new SearchResult(scope, hits, total, null);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Reads - or, when it is not there, builds and keeps - the index of every verse a
    /// translation has.
    /// </summary>
    /// <param name="translation">The translation.</param>
    /// <returns>The index, or <c>null</c> when a book could not be read to build it.</returns>
    private async Task<SearchIndex?> WholeIndexAsync(CatalogueTranslation translation)
    {
        PackInfo? info = await packs.GetInfoAsync(translation);
        if (info is null)
            return null;

        // The install time is part of the key, so reinstalling the pack makes the held index stale
        // and it is read again.
        string key = $"{translation.Key}|{info.InstalledAt:O}";
        if (key == _indexKey && _index is not null)
            return _index;

        string? stored = await store.Get(translation, SearchIndex.StorageKey);
        SearchIndex? index = SearchIndex.Read(stored);

        // A stored index that is missing, old or unreadable is rebuilt from the installed books.
        if (index is null)
        {
            List<(string Code, string Json)> books = [];
            foreach (string code in info.Books)
            {
                string? json = await packs.GetBookAsync(translation, code);
                if (json is null)
                {
                    logger.LogWarning("{Translation}: {Book} is missing, so it cannot be searched", translation.Key, code);
                    // One missing book fails the whole build, so a partial index is never saved.
                    return null;
                }

                books.Add((code, json));
            }

            string built = await SearchIndex.BuildAsync(books);
            await store.Save(translation, SearchIndex.StorageKey, built);
            // Read back from the saved JSON so the held index matches exactly what was stored.
            index = SearchIndex.Read(built);

            logger.LogInformation("{Translation}: made the search index ({Verses} verses)", translation.Key, index?.Verses.Count ?? 0);
        }

        _indexKey = key;
        _index = index;
        return index;
    }

    /// <summary>
    /// Fetches one book so it can be searched, and keeps it until another book is asked for.
    /// </summary>
    /// <param name="translation">The translation.</param>
    /// <param name="code">The book's code.</param>
    /// <param name="cancellationToken">Token used to cancel the work.</param>
    /// <returns>The index of the book, or <c>null</c> when it could not be read.</returns>
    private async Task<SearchIndex?> BookIndexAsync(CatalogueTranslation translation, string code,
        CancellationToken cancellationToken)
    {
        // Only the most recent book is held, so switching between books refetches each time.
        string key = translation.Key + "|" + code;
        if (key == _bookKey && _bookIndex is not null)
            return _bookIndex;

        SearchIndex index;
        try
        {
            using HttpClient client = httpClientFactory.CreateClient(CollectionClient.HttpClientName);
            string json = await client.GetStringAsync(translation.BookUrl(code), cancellationToken);
            index = SearchIndex.OfBook(code, json);
        }
        catch (Exception ex) when ((ex is HttpRequestException or JsonException or TaskCanceledException)
            && !cancellationToken.IsCancellationRequested)
        {
            logger.LogInformation("{Translation}: {Book} could not be read for a search: {Message}", translation.Key, code, ex.Message);
            return null;
        }

        // Nothing is held when the fetch fails, so the next search for that book tries again.
        _bookIndex = index;
        _bookKey = key;
        return index;
    }
}
