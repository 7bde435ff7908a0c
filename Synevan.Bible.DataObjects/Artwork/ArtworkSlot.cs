namespace Synevan.Bible.DataObjects.Artwork;

// Which reference an illustration anchors to.
public enum ArtworkSlot { Book, Chapter, Verse }
