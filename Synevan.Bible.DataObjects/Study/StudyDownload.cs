using System.Text.Json;

namespace Synevan.Bible.DataObjects.Study;

/// <summary>
/// A successful commentary download, as recorded beside the study SQLite database.
/// </summary>
/// <param name="DownloadedAt">When the archive was downloaded.</param>
/// <param name="Books">How many commentary entries the archive carried.</param>
/// <param name="Bytes">The size of the local database file, in bytes.</param>
public sealed record StudyDownloadInfo(DateTimeOffset DownloadedAt, int Books, long Bytes);

/// <summary>
/// The outcome of fetching the commentary archive.
/// </summary>
/// <param name="Succeeded">Whether the archive was downloaded and ingested.</param>
/// <param name="Info">The recorded details, when the download succeeded.</param>
/// <param name="Error">A message for the user, when it did not.</param>
public sealed record StudyDownloadResult(bool Succeeded, StudyDownloadInfo? Info, string? Error = null);
