using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Synevan.Bible.Interfaces.Providers;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Catalogue;
using Synevan.Bible.DataObjects.Configs;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.DataObjects.Packs;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.DataObjects.Study;

namespace Synevan.Bible.Services.Study;

/// <summary>
/// Service for one verse's notes, cross-references and original-language text.
/// Files are fetched — and kept — one book at a time, when a book is actually
/// read, unless the whole set has been downloaded on request. Each book's data
/// <em>task</em> is kept whole, and the first request starts the load (from the
/// local store, or from fetch.bible) while later ones share it.
/// </summary>
public sealed class VerseStudyService(
    IHttpClientFactory httpClientFactory,
    IBibleStorageProvider storage,
    IOptions<BibleClientConfig> options,
    ILogger<VerseStudyService> logger) : IVerseStudyService
{
    private const string DefaultBaseUrl = "https://v1.fetch.bible/";
    private const string StorageGroup = "study";
    private const string DownloadKey = "download";
    private const int DownloadConcurrency = 4;

    /// <summary>
    /// Where the study files are: the configured data endpoint when there is one, else fetch.bible.
    /// </summary>
    private string BaseUrl => string.IsNullOrWhiteSpace(options.Value.CollectionDataEndpoint)
        ? DefaultBaseUrl
        : options.Value.CollectionDataEndpoint.TrimEnd('/') + "/";

    /// <summary>
    /// Folder of each kind of file, so the downloads are laid out as the deployed
    /// files are.
    /// </summary>
    private const string NotesPath = "notes/eng_tyndale/html/";
    private const string CrossReferencePath = "crossref/small/";
    private const string HebrewPath = "bibles/hbo_sr/html/";
    private const string GreekPath = "bibles/grc_sr/html/";

    private readonly Dictionary<string, Task<Dictionary<(int Chapter, int Verse), string>>> _notes = [];
    private readonly Dictionary<string, Task<Dictionary<(int Chapter, int Verse), List<VerseCrossReference>>>> _crossReferences = [];
    private readonly Dictionary<string, Task<Dictionary<(int Chapter, int Verse), string>>> _original = [];

    /// <inheritdoc />
    public async Task<VerseStudyInfo> GetAsync(
        string book, int chapter, int verse, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(book);
        // Lowercased so "GEN" and "gen" share one cache entry and one storage key.
        var code = book.ToLowerInvariant();
        // Picks the language label, which must match the original-language file chosen in Start.
        var greek = BibleCanon.IsNewTestament(code);

        // All three, in parallel.
        var (notes, crossReferences, original) = Start(code);
        // WaitAsync abandons only this caller's wait. The shared loads keep running and stay
        // cached for other callers.
        await Task.WhenAll(notes, crossReferences, original).WaitAsync(cancellationToken);

        var key = (chapter, verse);
        return new VerseStudyInfo(
            code,
            chapter,
            verse,
            (await notes)?.GetValueOrDefault(key),
            (await crossReferences)?.GetValueOrDefault(key) ?? [],
            (await original)?.GetValueOrDefault(key),
            greek ? VerseStudyInfo.Greek : VerseStudyInfo.Hebrew);
    }

    /// <inheritdoc />
    public void Prefetch(string book)
    {
        // Null or empty names are ignored rather than thrown on, since a prefetch is only a hint.
        if (!string.IsNullOrEmpty(book))
        {
            // The returned tasks are deliberately not awaited. Only the cache entries matter, and
            // failures are already logged and cleared.
            Start(book.ToLowerInvariant());
        }
    }

    /// <inheritdoc />
    public async Task<StudyDownloadInfo?> GetDownloadAsync()
    {
        try
        {
            var json = await storage.Get(StorageGroup, DownloadKey);
            return string.IsNullOrWhiteSpace(json)
                ? null
                : JsonSerializer.Deserialize<StudyDownloadInfo>(json);
        }
        catch (JsonException)
        {
            // Invalid JSON in the record is reported the same as no record.
            return null; // treated as nothing downloaded
        }
    }

    /// <inheritdoc />
    /// <remarks>
    /// At most a few files at a time, to be friendly to the host. The record
    /// is written last, so what is left behind is honest about what is there.
    /// </remarks>
    public async Task<StudyDownloadResult> DownloadAllAsync(
        IReadOnlyList<string> books,
        IProgress<PackProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(books);

        // Lowercasing matches the cache and storage keys. Distinct keeps two parallel workers from
        // fetching and saving the same file.
        var codes = books.Select(b => b.ToLowerInvariant()).Distinct().ToList();

        // Each book has three deployed files. The original-language file depends on
        // the Testament, so it is chosen here rather than looked up per file later.
        var files = codes
            .SelectMany(code =>
            {
                var greek = BibleCanon.IsNewTestament(code);
                // Always three files per book, so 66 distinct books give 198 files and progress
                // totals.
                return new[]
                {
                    new StudyFile(code, "notes", NotesPath, json => StudyParser.ParseNotes(json)),
                    new StudyFile(
                        code, "crossref", CrossReferencePath, json => StudyParser.ParseCrossReferences(json)),
                    new StudyFile(
                        code,
                        greek ? "grc" : "hbo",
                        greek ? GreekPath : HebrewPath,
                        json => StudyParser.ParseOriginal(json)),
                };
            })
            .ToList();

        var done = 0;
        long bytes = 0;

        try
        {
            using var client = httpClientFactory.CreateClient(CollectionClient.HttpClientName);
            await Parallel.ForEachAsync(
                files,
                new ParallelOptions
                {
                    MaxDegreeOfParallelism = DownloadConcurrency,
                    CancellationToken = cancellationToken
                },
                async (file, token) =>
                {
                    // Uses the same "kind:book" key format as ReadAsync, so files saved here are
                    // what later reads find in the local store.
                    var key = file.Kind + ":" + file.Book;
                    var json = await storage.Get(StorageGroup, key);
                    if (string.IsNullOrEmpty(json))
                    {
                        using var response = await client.GetAsync(
                            new Uri(BaseUrl + file.Path + file.Book + ".json"), token);
                        // A 404 means the book has no file of this kind. It is skipped without
                        // failing the run, still counts toward progress and adds 0 bytes.
                        if (response.StatusCode != HttpStatusCode.NotFound)
                        {
                            response.EnsureSuccessStatusCode();
                            json = await response.Content.ReadAsStringAsync(token);
                            // Checked before it is stored, so a file that cannot be
                            // read is never mistaken for one already downloaded on a
                            // later run.
                            file.Check(json);
                            var saved = await storage.Save(StorageGroup, key, json);
                            if (saved.Status == StorageResultStatus.Failed)
                            {
                                throw new IOException(saved.Message
                                                      ?? "The study notes could not be stored.");
                            }
                        }
                    }

                    // Interlocked because up to DownloadConcurrency file bodies update these
                    // counters at the same time. For example, 198 files are reported as 1/198 up
                    // to 198/198, in completion order rather than list order.
                    Interlocked.Add(ref bytes, json is null ? 0 : Encoding.UTF8.GetByteCount(json));
                    progress?.Report(
                        new PackProgress(Interlocked.Increment(ref done), files.Count, file.Book));
                });

            // Reached only after every file has finished, so the record exists only for a complete
            // run.
            var info = new StudyDownloadInfo(
                DateTimeOffset.UtcNow,
                codes.Count,
                Interlocked.Read(ref bytes));
            await storage.Save(StorageGroup, DownloadKey, JsonSerializer.Serialize(info));
            logger.LogInformation(
                "Study notes: downloaded {Books} books ({Bytes} bytes)", codes.Count, info.Bytes);
            return new StudyDownloadResult(true, info);
        }
        catch (Exception error) when (error is
                                      HttpRequestException or JsonException or InvalidDataException
                                      or IOException or InvalidOperationException)
        {
            logger.LogWarning(error, "Study notes: the download did not finish");
            return new StudyDownloadResult(false, null, error.Message);
        }
        catch (TaskCanceledException error) when (!cancellationToken.IsCancellationRequested)
        {
            logger.LogWarning(error, "Study notes: a request timed out");
            return new StudyDownloadResult(false, null, "The connection timed out.");
        }
    }

    /// <inheritdoc />
    public async Task DeleteDownloadAsync()
    {
        await storage.DeleteAll(StorageGroup);
        // Clears the in-memory copies after the files are deleted, so later reads go back to the
        // store or the network instead of serving the removed data.
        ClearMemory(_notes);
        ClearMemory(_crossReferences);
        ClearMemory(_original);
    }

    private static void ClearMemory<T>(Dictionary<string, Task<T>> cache) where T : class
    {
        // Locks the same dictionary object that LoadAsync locks, so a clear cannot interleave with
        // an insert.
        lock (cache)
        {
            cache.Clear();
        }
    }

    /// <summary>
    /// Starts the three loads for a book (all already started means reuse), so
    /// that switching verses and opening the original text each find the work
    /// already done.
    /// </summary>
    private (Task<Dictionary<(int Chapter, int Verse), string>?> Notes,
        Task<Dictionary<(int Chapter, int Verse), List<VerseCrossReference>>?> CrossReferences,
        Task<Dictionary<(int Chapter, int Verse), string>?> Original) Start(string code)
    {
        // New Testament books read the Greek file, all others the Hebrew one.
        var greek = BibleCanon.IsNewTestament(code);
        return (
            LoadAsync(_notes, code, "notes", NotesPath, StudyParser.ParseNotes),
            LoadAsync(_crossReferences, code, "crossref", CrossReferencePath,
                StudyParser.ParseCrossReferences),
            LoadAsync(_original, code, greek ? "grc" : "hbo", greek ? GreekPath : HebrewPath,
                StudyParser.ParseOriginal));
    }

    /// <summary>
    /// The shared load: cached per book, reading from the local store (or, when
    /// there is nothing there, fetch.bible and keeping what came), and where another
    /// request got there first sharing its task. A load that threw or found nothing
    /// is cleared, so another go later is possible.
    /// </summary>
    private Task<T?> LoadAsync<T>(
        Dictionary<string, Task<T>> cache, string book, string kind, string path,
        Func<string, T> parse) where T : class
    {
        Task<T?> task;
        lock (cache)
        {
            if (cache.TryGetValue(book, out var found))
                return found;

            // The task is created and stored before the lock is released. A second caller that
            // arrives while the first load is still running finds it here and shares it, rather
            // than starting its own.
            task = ReadAsync(book, kind, path, parse);
            cache[book] = task;
        }

        // Failed, cancelled and empty loads are dropped from the cache, so the next request for
        // that book starts a fresh load instead of reusing a dead task. The IsFaulted and
        // IsCanceled checks come first, so Result is read only on a task that completed.
        _ = task.ContinueWith(
            t =>
            {
                if (t.IsFaulted || t.IsCanceled || t.Result is null)
                {
                    lock (cache)
                    {
                        cache.Remove(book);
                    }
                }
            },
            CancellationToken.None,
            TaskContinuationOptions.ExecuteSynchronously,
            TaskScheduler.Default);
        return task;
    }

    private async Task<T?> ReadAsync<T>(
        string book, string kind, string path, Func<string, T> parse) where T : class
    {
        var key = kind + ":" + book;
        try
        {
            var json = await storage.Get(StorageGroup, key);
            if (!string.IsNullOrEmpty(json))
            {
                // A stored copy that no longer parses is replaced by a fresh fetch, which also
                // overwrites it in the store.
                try
                {
                    return parse(json);
                }
                catch (JsonException)
                {
                    // unreadable: fall through and fetch afresh
                }
            }

            using var client = httpClientFactory.CreateClient(CollectionClient.HttpClientName);
            // A missing file arrives as an HttpRequestException and ends in the catch below as
            // null.
            json = await client.GetStringAsync(new Uri(BaseUrl + path + book + ".json"));
            // The fetched text is parsed before it is saved, so text that cannot be read is never
            // stored and later taken as a good local copy.
            var parsed = parse(json);
            await storage.Save(StorageGroup, key, json);
            return parsed;
        }
        catch (Exception error) when (error is
                                      HttpRequestException or JsonException or InvalidOperationException
                                      or TaskCanceledException)
        {
            // A book simply without a file of this kind is normal, and an unknown or
            // empty file reads as no data — this is offline-tolerant.
            logger.LogInformation(
                "Study {Kind} for {Book} not available: {Message}", kind, book, error.Message);
            // Null, rather than an exception, reaches LoadAsync, which clears the entry so a later
            // request retries.
            return null;
        }
    }

    /// <summary>
    /// One deployed file of study data: where it lives, and how to refuse one that is
    /// not what the host should send.
    /// </summary>
    private sealed record StudyFile(string Book, string Kind, string Path, Func<string, object> Parse)
    {
        /// <summary>Reads the content once, only so a bad file is caught while downloading.</summary>
        public void Check(string text) => Parse(text);
    }
}
