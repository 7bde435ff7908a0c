using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Search;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// Word search in a translation: every book of an installed pack, or one book.
/// </summary>
public interface ISearchService
{
    Task<SearchScope> GetScopeAsync(CatalogueTranslation translation, string? book);

    Task<SearchResult> SearchAsync(CatalogueTranslation translation, string query, string? book,
        bool onlyBook, int max, CancellationToken cancellationToken = default);
}
