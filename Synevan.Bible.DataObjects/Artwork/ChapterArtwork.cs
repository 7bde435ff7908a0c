namespace Synevan.Bible.DataObjects.Artwork;

/// <summary>The pictures one chapter shows: the book's, the chapter's, and those keyed by verse.</summary>
public sealed record ChapterArtwork(ArtworkImage? Book, ArtworkImage? Chapter, IReadOnlyDictionary<int, ArtworkImage> Verses)
{
    /// <summary>A chapter without pictures.</summary>
    public static ChapterArtwork None { get; } = new(null, null, new Dictionary<int, ArtworkImage>());

    public bool IsEmpty => Book is null && Chapter is null && Verses.Count == 0;
}
