/*
 * Stores text values as files on disk, with one folder per group key and one file per key, all
 * under a ".bibles" folder inside the data folder given at construction. Get returns a file's
 * text. Save writes one file. SaveAll writes many by calling Save for each. Delete and DeleteAll
 * remove one file or a whole group folder, reporting Success or NotExist. Errors inside these
 * operations are logged and returned as Failed results (or null from Get) instead of being thrown.
 */
using IndexedDB.Blazor;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Responses.Bibles;
using Synevan.Bible.DataObjects.Search;
using Synevan.Bible.Interfaces.Providers;
using Synevan.Bible.Services.Base;
using static Synevan.Bible.Common.Constants.BibleConstants;

namespace Synevan.Bible.Services.Providers;
public class BibleFileProvider : BaseService, IBibleStorageProvider
{
    private readonly string _basePath;

    public BibleFileProvider(ILogger<BibleFileProvider> logger, string dataFolder)
        : base(logger)
    {
        // The root folder is created once here; group folders are created later by Save when
        // needed.
        _basePath = Path.Combine(dataFolder, StoreName);

        if (!Directory.Exists(_basePath))
            Directory.CreateDirectory(_basePath);
    }

    public static string StoreName => ".bibles";

    /// <summary>
    /// A missing file and a read error both return null, so callers cannot tell them apart.
    /// </summary>
    public async Task<string?> Get(string groupKey, string key)
    {
        try
        {
            Logger.LogDebug($"{nameof(BibleFileProvider)}.{nameof(Get)} :: Start");

            string path = GetFilePath(groupKey, key);

            return File.Exists(path)
                ? await File.ReadAllTextAsync(path)
                : null;
        }
        catch (Exception e)
        {
            Logger.LogError(e, $"{nameof(BibleFileProvider)}.{nameof(Get)} :: Error");
            return null;
        }
        finally
        {
            Logger.LogDebug($"{nameof(BibleFileProvider)}.{nameof(Get)}  :: End");
        }
    }

    public async Task<StorageResultEvent> Save(string groupKey, string key, string value)
    {
        try
        {
            Logger.LogDebug($"{nameof(BibleFileProvider)}.{nameof(Save)} :: Start");

            string folderPath = GetFolderPath(groupKey);
            string filePath = GetFilePath(groupKey, key);

            // The write below fails if the group folder does not exist, so it is created first.
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);

            // An existing file for the same key is overwritten.
            await File.WriteAllTextAsync(filePath, value);

            return CreateResult(StorageResultStatus.Success, filePath);
        }
        catch (Exception e)
        {
            Logger.LogError(e, $"{nameof(BibleFileProvider)}.{nameof(Save)} :: Error");
            return CreateErrorResult(e);
        }
        finally
        {
            Logger.LogDebug($"{nameof(BibleFileProvider)}.{nameof(Save)}  :: End");
        }
    }

    public async Task<StorageResultEvent> SaveAll(
        string groupKey,
        IReadOnlyDictionary<string, string> items)
    {
        // A null dictionary throws here, outside any try block, unlike the other failures in this
        // class.
        ArgumentNullException.ThrowIfNull(items);

        // Items are saved one at a time in enumeration order; files written before a failure stay
        // on disk.
        foreach ((string key, string value) in items)
        {
            var result = await Save(groupKey, key, value);
            // The Failed result from Save, carrying the exception message, is passed back
            // unchanged.
            if (result.Status == StorageResultStatus.Failed)
                return result;
        }

        // An empty dictionary still succeeds, with the message "0 items saved to" plus the group
        // key.
        return CreateResult(
            StorageResultStatus.Success,
            $"{items.Count} items saved to {groupKey}");
    }

    public Task<StorageResultEvent> Delete(string groupKey, string key)
    {
        // The synchronous file check and delete run inside a started task so the method can return
        // a Task.
        return Task.Factory.StartNew(() =>
        {
            try
            {
                Logger.LogDebug($"{nameof(BibleFileProvider)}.{nameof(Delete)} :: Start");

                string path = GetFilePath(groupKey, key);

                if (File.Exists(path))
                {
                    File.Delete(path);
                    return CreateResult(StorageResultStatus.Success, $"{key} deleted");
                }

                return CreateResult(StorageResultStatus.NotExist, $"{key} File does not exist");
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"{nameof(BibleFileProvider)}.{nameof(Delete)} :: Error");
                return CreateErrorResult(e);
            }
            finally
            {
                Logger.LogDebug($"{nameof(BibleFileProvider)}.{nameof(Delete)}  :: End");
            }
        });
    }

    public Task<StorageResultEvent> DeleteAll(string groupKey)
    {
        return Task.Factory.StartNew(() =>
        {
            try
            {
                Logger.LogDebug($"{nameof(BibleFileProvider)}.{nameof(DeleteAll)} :: Start");

                string folderPath = GetFolderPath(groupKey);

                if (Directory.Exists(folderPath))
                {
                    // Recursive deletion removes every key file in the group along with the
                    // folder.
                    Directory.Delete(folderPath, recursive: true);
                    return CreateResult(StorageResultStatus.Success, $"{groupKey} folder deleted");
                }

                return CreateResult(StorageResultStatus.NotExist, $"{groupKey} folder does not exist");
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"{nameof(BibleFileProvider)}.{nameof(DeleteAll)} :: Error");
                return CreateErrorResult(e);
            }
            finally
            {
                Logger.LogDebug($"{nameof(BibleFileProvider)}.{nameof(DeleteAll)}  :: End");
            }
        });
    }

    #region Helpers

    /// <summary>
    /// Each result gets a fresh Guid as its Transaction, so no two results share one.
    /// </summary>
    private static StorageResultEvent CreateErrorResult(Exception e) =>
        new()
        {
            Transaction = Guid.NewGuid(),
            Message = e.Message,
            Status = StorageResultStatus.Failed
        };

    private static StorageResultEvent CreateResult(
        StorageResultStatus status,
        string? message = null) =>
        new()
        {
            Transaction = Guid.NewGuid(),
            Message = message,
            Status = status
        };

    private string GetFolderPath(string groupKey) =>
        Path.Combine(_basePath, groupKey);

    /// <summary>
    /// For example, groupKey "kjv" and key "john" give dataFolder/.bibles/kjv/john.rba.
    /// </summary>
    private string GetFilePath(string groupKey, string key) =>
        Path.Combine(_basePath, groupKey, $"{key}.rba");

    #endregion
}
