using Synevan.Bible.DataObjects.Stories;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The stories shown on the home page.
/// </summary>
public interface IStoryService
{
    Task<IReadOnlyList<Story>> GetAsync(CancellationToken cancellationToken = default);
}
