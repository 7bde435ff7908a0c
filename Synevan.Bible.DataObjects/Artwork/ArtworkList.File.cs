/*
 * Mirrors the JSON layout of artwork.json for deserialisation. The file holds a schema version and
 * separate lists of images and covers. Every entry carries an id, a title, an optional book,
 * chapter and verse span, a pixel size, a colour and image addresses.
 */
using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Artwork;

// The shapes of artwork.json as it is written; ArtworkList checks every value before using it.
public static partial class ArtworkList
{
    /// <summary>
    /// Both lists are nullable because the file may leave them out. SchemaVersion stays 0 when its
    /// key is absent.
    /// </summary>
    private sealed class ArtworkFile
    {
        [JsonPropertyName("schemaVersion")]
        public int SchemaVersion { get; set; }

        [JsonPropertyName("images")]
        public List<ArtworkEntry>? Images { get; set; }

        [JsonPropertyName("covers")]
        public List<ArtworkEntry>? Covers { get; set; }
    }

    private sealed class ArtworkEntry
    {
        [JsonPropertyName("id")] public string? Id { get; set; }
        [JsonPropertyName("title")] public string? Title { get; set; }
        [JsonPropertyName("book")] public string? Book { get; set; }
        /// <summary>
        /// The chapter and verse fields are nullable, so a missing key can be told apart from zero.
        /// Width and Height simply read as 0 when missing.
        /// </summary>
        [JsonPropertyName("chapter")] public int? Chapter { get; set; }
        [JsonPropertyName("verse")] public int? Verse { get; set; }
        [JsonPropertyName("verseEnd")] public int? VerseEnd { get; set; }
        [JsonPropertyName("width")] public int Width { get; set; }
        [JsonPropertyName("height")] public int Height { get; set; }
        [JsonPropertyName("colour")] public string? Colour { get; set; }
        [JsonPropertyName("src")] public string? Src { get; set; }
        [JsonPropertyName("thumb")] public string? Thumb { get; set; }
    }
}
