using Synevan.Bible.DataObjects.Artwork;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The artwork the home page and the reader may show; never null.
/// </summary>
public interface IArtworkService
{
    Task<ArtworkIndex> GetAsync(CancellationToken cancellationToken = default);
}
