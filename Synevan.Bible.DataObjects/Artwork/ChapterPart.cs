namespace Synevan.Bible.DataObjects.Artwork;

/// <summary>One part of a split chapter: a stretch of HTML, or a picture at its slot.</summary>
public sealed record ChapterPart(string? Html, ArtworkImage? Image, ArtworkSlot Slot);
