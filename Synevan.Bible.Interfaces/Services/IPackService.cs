/*
 * Declares the life of an offline translation pack. A pack is downloaded from its books given in
 * order, with optional progress and cancellation. One book is read back as a string or null.
 * Installed packs are listed against a catalogue, deleted, or checked for an update.
 */
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Packs;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// Translations downloaded whole for offline reading.
/// </summary>
public interface IPackService
{
    Task<PackInfo?> GetInfoAsync(CatalogueTranslation translation);

    Task<string?> GetBookAsync(CatalogueTranslation translation, string bookCode);

    Task DeleteAsync(CatalogueTranslation translation);

    Task<IReadOnlyList<InstalledPack>> ListInstalledAsync(BibleCatalogue catalogue);

    Task<PackResult> DownloadAsync(
        CatalogueTranslation translation,
        IReadOnlyList<string> booksInOrder,
        IProgress<PackProgress>? progress = null,
        CancellationToken cancellationToken = default);

    Task<PackUpdateStatus> CheckForUpdateAsync(CatalogueTranslation translation, CancellationToken cancellationToken = default);
}
