using Synevan.Bible.DataObjects.Events;

namespace Synevan.Bible.Interfaces.Providers;

/// <summary>
/// Text kept on the device under a group and a key; each host registers its own.
/// </summary>
public interface IBibleStorageProvider
{
    /// <summary>The stored text, or null when there is none.</summary>
    Task<string?> Get(string groupKey, string key);

    Task<StorageResultEvent> Save(string groupKey, string key, string value);

    Task<StorageResultEvent> SaveAll(string groupKey, IReadOnlyDictionary<string, string> items);

    Task<StorageResultEvent> Delete(string groupKey, string key);

    Task<StorageResultEvent> DeleteAll(string groupKey);
}
