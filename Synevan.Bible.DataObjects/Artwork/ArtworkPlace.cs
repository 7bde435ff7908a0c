namespace Synevan.Bible.DataObjects.Artwork;

/// <summary>
/// Where a picture sits: a whole book (no chapter), a whole chapter (no verse), or a verse range
/// within one. The book is a lower-case code.
/// </summary>
public sealed record ArtworkPlace(string Book, int? Chapter, int? FirstVerse, int? LastVerse, string Title);
