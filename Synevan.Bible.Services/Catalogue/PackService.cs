using Microsoft.Extensions.Logging;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.DataObjects.Packs;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Search;

namespace Synevan.Bible.Services.Catalogue;

/// <summary>
/// Downloads, keeps and deletes a translation's whole-volume offline pack.
/// </summary>
/// <remarks>
/// <para>
/// <b>One download request per book, every time.</b> The host package ships one JSON file per
/// book (<see cref="CatalogueTranslation.PackLayout"/>), so a download fetches the books one by one.
/// </para>
/// <para>
/// <b>A download is all-or-nothing.</b> Nothing is written unless every book lands, so the
/// pack screen can never show "downloaded" for a book the device does not hold.
/// </para>
/// <para>
/// <b>The storage group is the pack.</b> Every book, the search index and the pack information
/// file live in one storage group, so deleting the group removes the whole pack.
/// </para>
/// <para>
/// <b>The installed translations are indexed separately</b> (<see cref="TranslationStore"/>)
/// because the store keeps no index of its groups and the pack screen lists them.
/// </para>
/// </remarks>
public sealed class PackService : IPackService
{
    private readonly ILogger<PackService> logger;
    private readonly IHttpClientFactory httpClientFactory;
    private readonly TranslationStore store;

    /// <summary>The key the pack information file is saved under.</summary>
    private const string InfoKey = "pack";

    /// <summary>
    /// How many book downloads run at once.
    /// </summary>
    private const int Concurrency = 8;

    /// <summary>Initializes a new instance of the <see cref="PackService"/> class.</summary>
    public PackService(
        ILogger<PackService> logger,
        IHttpClientFactory httpClientFactory,
        TranslationStore store)
    {
        this.logger = logger;
        this.httpClientFactory = httpClientFactory;
        this.store = store;
    }

    /// <summary>
    /// The books a pack fetches, resolved against <paramref name="booksInOrder"/> — the
    /// translation's exact book set.
    /// </summary>
    public static IReadOnlyList<string> BooksOf(
        CatalogueTranslation translation,
        IReadOnlyList<string> booksInOrder)
    {
        ArgumentNullException.ThrowIfNull(translation);

        return translation.BookCodes(booksInOrder);
    }

    /// <inheritdoc />
    public async Task<PackInfo?> GetInfoAsync(CatalogueTranslation translation)
    {
        // An absent, blank or unreadable information file all mean "not installed"; a malformed
        // file is reported as null rather than thrown.
        var serialized = await store.Get(translation, InfoKey);
        if (string.IsNullOrWhiteSpace(serialized))
        {
            return null;
        }

        try
        {
            var info = System.Text.Json.JsonSerializer.Deserialize<PackInfo>(serialized);
            if (info is not null)
            {
                // Reading a valid information file also re-records the translation as installed,
                // so an index that lost its entry is repaired on the next read.
                await store.SetInstalled(translation, true);
            }

            return info;
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <inheritdoc />
    public Task<string?> GetBookAsync(CatalogueTranslation translation, string bookCode)
    {
        ArgumentNullException.ThrowIfNull(bookCode);

        // Reads under the same lower-cased key the download wrote, so a book code's letter case
        // does not matter.
        return store.Get(translation, BookKey(bookCode));
    }

    /// <inheritdoc />
    public async Task DeleteAsync(CatalogueTranslation translation)
    {
        // The group goes first, then the index entry, so the index never names a pack whose group
        // was already removed while still listing it.
        await store.DeleteAll(translation);
        await store.SetInstalled(translation, false);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<InstalledPack>> ListInstalledAsync(BibleCatalogue catalogue)
    {
        ArgumentNullException.ThrowIfNull(catalogue);

        var found = new List<InstalledPack>();
        // Keys the catalogue no longer knows are skipped but left in the index.
        foreach (var key in await store.InstalledKeys())
        {
            var translation = catalogue.Find(key);
            if (translation is null)
            {
                continue;
            }

            var info = await GetInfoAsync(translation);
            if (info is null)
            {
                // The index names a pack whose information file is gone — keep the list honest.
                await store.SetInstalled(translation, false);
                continue;
            }

            found.Add(new InstalledPack(translation, info));
        }

        // Largest packs first, by the book bytes recorded at download time.
        return found.OrderByDescending(p => p.Info.Bytes).ToList();
    }

    /// <inheritdoc />
    public async Task<PackResult> DownloadAsync(
        CatalogueTranslation translation,
        IReadOnlyList<string> booksInOrder,
        IProgress<PackProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(translation);
        ArgumentNullException.ThrowIfNull(booksInOrder);

        if (!TranslationStore.CanStore(translation))
        {
            return new PackResult(false, null, $"{translation.Name.English} may not be downloaded on this device.");
        }

        var books = BooksOf(translation, booksInOrder);
        if (books.Count == 0)
        {
            return new PackResult(false, null, "The translation lists no books.");
        }

        // Whether a pack already exists decides both the clean start below and what a failure
        // rolls back.
        var previous = await GetInfoAsync(translation);

        // A pack that is being downloaded afresh starts from no books, so leftovers of a deleted
        // predecessor can never count.
        if (previous is null)
        {
            await store.DeleteAll(translation);
        }

        try
        {
            // The client is created per download and disposed when it ends; the parallel lambdas
            // share it.
            using var client = httpClientFactory.CreateClient(CollectionClient.HttpClientName);

            // Each worker writes only its own slot, so the arrays need no lock and keep book order
            // whatever order the downloads finish in.
            var texts = new string[books.Count];
            var validators = new string?[books.Count];
            var done = 0;

            await Parallel.ForEachAsync(
                Enumerable.Range(0, books.Count),
                new ParallelOptions { MaxDegreeOfParallelism = Concurrency, CancellationToken = cancellationToken },
                async (i, token) =>
                {
                    var code = books[i];
                    using var response = await client.GetAsync(translation.BookUrl(code), token);
                    // Any non-success status aborts the whole download through the catch below,
                    // keeping it all-or-nothing.
                    response.EnsureSuccessStatusCode();

                    var text = await response.Content.ReadAsStringAsync(token);
                    if (!IsBook(text, code))
                    {
                        throw new InvalidDataException($"{code}.json is not a book file.");
                    }

                    texts[i] = text;
                    validators[i] = ValidatorOf(response);
                    // Progress counts completions, not positions: with 8 workers the book named
                    // may not be the next in order, and done runs from 1 to the book count.
                    progress?.Report(new PackProgress(Interlocked.Increment(ref done), books.Count, code));
                });

            var items = new Dictionary<string, string>();
            for (var i = 0; i < books.Count; i++)
            {
                items[BookKey(books[i])] = texts[i];
            }

            // The index is built only after every book arrived and is stored in the same write as
            // the books.
            items[SearchIndex.StorageKey] = await SearchIndex.BuildAsync(
                books.Select((code, i) => (code, texts[i])),
                cancellationToken);

            // Books and index are written before the information file, so an interrupted save
            // leaves no information file and the pack reads as not installed.
            var saved = await store.SaveAll(translation, items);
            if (saved.Status == StorageResultStatus.Failed)
            {
                throw new IOException(saved.Message ?? "The books could not be stored.");
            }

            // Measured before the information file exists, so it counts the books alone — the
            // number the screen shows and a re-downloaded pack is compared with.
            var bytes = texts.Sum(t => (long)System.Text.Encoding.UTF8.GetByteCount(t));

            // Kept only where the host volunteered one. An empty map is stored as no map at all,
            // which is what a host with no validators is: such a pack reports "cannot tell",
            // never a false "up to date".
            var recorded = new Dictionary<string, string>();
            for (var i = 0; i < books.Count; i++)
            {
                var validator = validators[i];
                if (validator is not null && validator.Length > 0)
                {
                    recorded[books[i]] = validator;
                }
            }

            // Stored last: its presence is what marks the pack as installed.
            var info = new PackInfo(DateTimeOffset.UtcNow, books, bytes, recorded.Count == 0 ? null : recorded);
            await store.Save(
                translation,
                InfoKey,
                System.Text.Json.JsonSerializer.Serialize(info));

            await store.SetInstalled(translation, true);

            logger.LogInformation(
                "{Translation}: downloaded {Count} books ({Bytes} bytes)",
                translation.Key,
                books.Count,
                bytes);

            return new PackResult(true, info, null);
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidDataException or IOException or OperationCanceledException)
        {
            // Roll back only what this attempt added; a pack that was already on the device is
            // never torn down by a failed attempt to refresh it.
            if (previous is null)
            {
                await store.DeleteAll(translation);
                await store.SetInstalled(translation, false);
            }

            // A cancellation asked for by the caller is rethrown after the rollback; an HttpClient
            // timeout also surfaces as OperationCanceledException but is reported as a failed
            // result.
            if (ex is OperationCanceledException && cancellationToken.IsCancellationRequested)
            {
                throw;
            }

            logger.LogWarning(ex, "{Translation}: the download failed", translation.Key);

            // On failure the previous pack information, if any, is returned, since that pack is
            // still on the device.
            return new PackResult(false, previous, ex.Message);
        }
    }

    /// <inheritdoc />
    public async Task<PackUpdateStatus> CheckForUpdateAsync(
        CatalogueTranslation translation,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(translation);

        var info = await GetInfoAsync(translation);
        var kept = info?.Validators;

        // A pack that kept no validators — an old pack, or a host with no validators — cannot
        // be compared, so the honest answer is that it cannot tell.
        if (kept is null || kept.Count <= 0)
        {
            return PackUpdateStatus.Unknown;
        }

        var changed = 0;
        var failed = 0;

        // A host that cannot even be asked says Unknown, not UpToDate; a book that answers but has
        // moved counts as changed; a changed answer outweighs any failures, because it is the
        // stronger one to act on.
        try
        {
            using var client = httpClientFactory.CreateClient(CollectionClient.HttpClientName);

            // Asks only about books the pack recorded, with HEAD requests so no book body is
            // downloaded.
            await Parallel.ForEachAsync(
                info!.Books,
                new ParallelOptions { MaxDegreeOfParallelism = Concurrency, CancellationToken = cancellationToken },
                async (code, token) =>
                {
                    try
                    {
                        using var request = new HttpRequestMessage(HttpMethod.Head, translation.BookUrl(code));
                        using var response = await client.SendAsync(request, token);
                        response.EnsureSuccessStatusCode();

                        // Only a book the pack actually kept a validator for is compared — a pack
                        // may hold some books' validators and not others'.
                        if (kept.TryGetValue(code, out var recorded))
                        {
                            var current = ValidatorOf(response);

                            // A host that now gives no validator for a book is not counted as a
                            // change.
                            if (current is { Length: > 0 } && current != recorded)
                            {
                                Interlocked.Increment(ref changed);
                            }
                        }
                    }
                    catch (HttpRequestException)
                    {
                        // Only HttpRequestException is counted per book; other exceptions,
                        // including per-request timeouts, end the whole check.
                        Interlocked.Increment(ref failed);
                    }
                });
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // A cancellation the caller did not request, such as a timeout, answers Unknown; a
            // requested one propagates.
            return PackUpdateStatus.Unknown;
        }

        return changed > 0 ? PackUpdateStatus.UpdateAvailable
            : failed > 0 ? PackUpdateStatus.Unknown
            : PackUpdateStatus.UpToDate;
    }

    /// <summary>
    /// The host's answer for one book, as its validator, or null when it gave none. The entity
    /// tag is preferred; where a host gives only a modification date, that stands in for it.
    /// </summary>
    private static string? ValidatorOf(HttpResponseMessage response)
    {
        var tag = response.Headers.ETag;

        // The entity tag is kept as sent, quotes and weak prefix included; a date is stored as
        // round-trip UTC text, e.g. 2024-01-02T03:04:05.0000000Z, so the same date always compares
        // equal.
        return tag is { } ? tag.Tag
            : response.Content.Headers.LastModified is { } dated ? dated.UtcDateTime.ToString("O", System.Globalization.CultureInfo.InvariantCulture)
            : null;
    }

    /// <summary>The storage key a book is saved under.</summary>
    private static string BookKey(string bookCode) => "book-" + bookCode.ToLowerInvariant();

    /// <summary>
    /// Whether a downloaded file really is the book it was asked for.
    /// </summary>
    /// <remarks>
    /// A host that does not know the path answers with <c>index.html</c>, and another may answer
    /// with a file for a different book; both must fail the download rather than be stored.
    /// </remarks>
    private static bool IsBook(string json, string code)
    {
        try
        {
            using var document = System.Text.Json.JsonDocument.Parse(json);

            // The root must be an object whose string "book" matches the requested code ignoring
            // case and which has a "contents" property.
            return document.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object
                && document.RootElement.TryGetProperty("book", out var found)
                && found.ValueKind == System.Text.Json.JsonValueKind.String
                && string.Equals(found.GetString(), code, StringComparison.OrdinalIgnoreCase)
                && document.RootElement.TryGetProperty("contents", out _);
        }
        catch (System.Text.Json.JsonException)
        {
            return false;
        }
    }
}
