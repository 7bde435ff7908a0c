using Synevan.Bible.DataObjects.Catalogue;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// Loads one collection's manifest, from the device while it is fresh, else from its server.
/// </summary>
public interface ICollectionClient
{
    Task<CollectionLoadResult> LoadAsync(CollectionDescriptor collection, bool forceRefresh, CancellationToken cancellationToken = default);
}
