using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue;

/// <summary>A translation's names as its manifest gives them.</summary>
public sealed class ManifestName
{
    [JsonPropertyName("english")]
    public string? English { get; set; }

    [JsonPropertyName("english_abbrev")]
    public string? EnglishAbbrev { get; set; }
}
