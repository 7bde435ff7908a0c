using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Reading;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// Loads a book to read, from the device first, else from the network.
/// </summary>
public interface IBibleReader
{
    Task<BookLoadResult> LoadBookAsync(CatalogueTranslation translation, string bookCode, CancellationToken cancellationToken = default);
}
