using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue;

/// <summary>A language as a collection manifest names it.</summary>
public sealed class ManifestLanguage
{
    [JsonPropertyName("english")]
    public string? English { get; set; }

    /// <summary>The name in the language itself.</summary>
    [JsonPropertyName("local")]
    public string? Local { get; set; }

    /// <summary>Number of speakers, used to order the language picker.</summary>
    [JsonPropertyName("population")]
    public long? Population { get; set; }
}
