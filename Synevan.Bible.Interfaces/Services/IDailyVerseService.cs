using Synevan.Bible.DataObjects.Reading;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The verse of the day.
/// </summary>
public interface IDailyVerseService
{
    Task<DailyVerse?> GetAsync(DateOnly day, CancellationToken cancellationToken = default);
}
