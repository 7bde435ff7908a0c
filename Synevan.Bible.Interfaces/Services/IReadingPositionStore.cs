using Synevan.Bible.DataObjects.Reading;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// Where the reader last was.
/// </summary>
public interface IReadingPositionStore
{
    Task<ReadingPosition?> GetAsync();

    Task SaveAsync(ReadingPosition position);
}
