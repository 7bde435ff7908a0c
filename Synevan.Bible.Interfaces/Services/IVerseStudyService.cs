using Synevan.Bible.DataObjects.Packs;
using Synevan.Bible.DataObjects.Study;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// One verse's notes, cross references and original text, and the offline study download.
/// </summary>
public interface IVerseStudyService
{
    Task<VerseStudyInfo> GetAsync(string book, int chapter, int verse, CancellationToken cancellationToken = default);

    void Prefetch(string book);

    Task<StudyDownloadInfo?> GetDownloadAsync();

    Task<StudyDownloadResult> DownloadAllAsync(
        IReadOnlyList<string> books,
        IProgress<PackProgress>? progress = null,
        CancellationToken cancellationToken = default);

    Task DeleteDownloadAsync();
}
