using Synevan.Bible.DataObjects.Catalogue;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The catalogue of translations built from every configured collection.
/// </summary>
public interface ICatalogueService
{
    event EventHandler? Changed;

    BibleCatalogue Current { get; }

    Task<BibleCatalogue> LoadAsync(CancellationToken cancellationToken = default);

    Task<BibleCatalogue> RefreshAsync(CancellationToken cancellationToken = default);
}
