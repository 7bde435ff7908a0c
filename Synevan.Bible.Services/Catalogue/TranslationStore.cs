using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Enums;
using Synevan.Bible.Interfaces.Providers;

namespace Synevan.Bible.Services.Catalogue;

/// <summary>
/// Keeps the record of which host-package translations are installed on this device.
/// </summary>
/// <remarks>
/// <para>
/// The store keeps no index of its groups, so a translation's groups cannot be discovered
/// again after the page is reloaded. The installed keys are indexed here, in a small group
/// of their own, so <c>IPackService.ListInstalledAsync</c> can list them.
/// </para>
/// </remarks>
public sealed class TranslationStore(IBibleStorageProvider storage)
{
    /// <summary>The store group the index itself is saved in; never a translation group.</summary>
    private const string IndexGroup = "installed";

    /// <summary>The key the index is saved under.</summary>
    private const string IndexKey = "index";

    /// <summary>One change of the index at a time, so no update is lost.</summary>
    private readonly SemaphoreSlim _indexGate = new(1, 1);

    /// <summary>
    /// Whether <paramref name="translation"/> is the kind a device may keep offline at all.
    /// Only a host package is.
    /// </summary>
    /// <remarks>
    /// Nothing here derives "may this be cached?" from its size or its host: only a translation
    /// delivered as <see cref="DeliveryPolicy.Offline"/> is written to the offline store.
    /// </remarks>
    public static bool CanStore(CatalogueTranslation translation)
    {
        ArgumentNullException.ThrowIfNull(translation);

        // Every write below goes through this check; reads and deletes do not, so an earlier cache
        // can still be read or removed.
        return translation.Delivery == DeliveryPolicy.Offline;
    }

    /// <summary>Reads one value from a translation's cache group.</summary>
    public Task<string?> Get(CatalogueTranslation translation, string key)
    {
        ArgumentNullException.ThrowIfNull(translation);

        return storage.Get(GroupKey(translation), key);
    }

    /// <summary>
    /// Saves one value into a translation's offline group.
    /// </summary>
    /// <remarks>
    /// A deliberately separate group per translation, so one translation can be cleared without
    /// disturbing another.
    /// </remarks>
    public Task<StorageResultEvent> Save(CatalogueTranslation translation, string key, string value)
    {
        ArgumentNullException.ThrowIfNull(translation);

        // Refusals come back as a Failed result instead of an exception, matching how the storage
        // provider reports its own failures.
        if (!CanStore(translation))
        {
            return Task.FromResult(new StorageResultEvent {
                Transaction = Guid.NewGuid(),
                Status = StorageResultStatus.Failed,
                Message = $"{translation.Key} may not be stored on this device ({translation.Delivery})."
            });
        }

        return storage.Save(GroupKey(translation), key, value);
    }

    /// <summary>Saves many values into a translation's offline group in one pass.</summary>
    /// <remarks>
    /// One write for a whole translation rather than one per book. Held to the same rule as
    /// <see cref="Save"/>: a translation that may not be stored offline is refused outright.
    /// </remarks>
    public Task<StorageResultEvent> SaveAll(CatalogueTranslation translation, IReadOnlyDictionary<string, string> items)
    {
        ArgumentNullException.ThrowIfNull(translation);
        ArgumentNullException.ThrowIfNull(items);

        if (!CanStore(translation))
        {
            return Task.FromResult(new StorageResultEvent {
                Transaction = Guid.NewGuid(),
                Status = StorageResultStatus.Failed,
                Message = $"{translation.Key} may not be stored on this device ({translation.Delivery})."
            });
        }

        return storage.SaveAll(GroupKey(translation), items);
    }

    /// <summary>Deletes one value from a translation's offline group.</summary>
    public Task<StorageResultEvent> Delete(CatalogueTranslation translation, string key)
    {
        ArgumentNullException.ThrowIfNull(translation);

        return storage.Delete(GroupKey(translation), key);
    }

    /// <summary>
    /// Deletes a translation's whole offline group and nothing else.
    /// </summary>
    public Task<StorageResultEvent> DeleteAll(CatalogueTranslation translation)
    {
        ArgumentNullException.ThrowIfNull(translation);

        return storage.DeleteAll(GroupKey(translation));
    }

    /// <summary>The installed translations' package keys, in the order they were installed.</summary>
    public async Task<IReadOnlyList<string>> InstalledKeys()
    {
        var serialized = await storage.Get(IndexGroup, IndexKey);
        if (string.IsNullOrWhiteSpace(serialized))
        {
            return Array.Empty<string>();
        }

        try
        {
            // A stored literal null reads as an empty list; any unreadable index reads as no
            // translations installed.
            return System.Text.Json.JsonSerializer.Deserialize<List<string>>(serialized) ?? new();
        }
        catch (System.Text.Json.JsonException)
        {
            return Array.Empty<string>();
        }
    }

    /// <summary>Records (<paramref name="installed"/> = true) or forgets one translation.</summary>
    public async Task SetInstalled(CatalogueTranslation translation, bool installed)
    {
        ArgumentNullException.ThrowIfNull(translation);

        // Read, change and write back under the gate: two calls interleaving would lose one update.
        await _indexGate.WaitAsync();
        try
        {
            var keys = (await InstalledKeys()).ToList();

            // Adding skips a key already present and removing clears every copy, so repeated calls
            // change nothing and the index holds no duplicates.
            var changed = installed
                ? !keys.Contains(translation.Key, StringComparer.Ordinal)
                : keys.RemoveAll(k => k == translation.Key) > 0;

            if (installed && changed)
            {
                keys.Add(translation.Key);
            }

            // Writes only when the list really changed, keeping repeated reads from rewriting the
            // index.
            if (changed)
            {
                await storage.Save(IndexGroup, IndexKey, System.Text.Json.JsonSerializer.Serialize(keys));
            }
        }
        finally
        {
            _indexGate.Release();
        }
    }

    /// <summary>
    /// The store group a translation's cache lives in: the translation key with each colon
    /// replaced by an underscore.
    /// </summary>
    private static string GroupKey(CatalogueTranslation translation) => "bible-" + translation.Key.Replace(':', '_');
}
