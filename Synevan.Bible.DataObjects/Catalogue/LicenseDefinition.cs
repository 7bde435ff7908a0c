using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue;

/// <summary>
///     Represents a license definition entry, associating a license
///     with its human-readable title and structured usage restrictions.
/// </summary>
public sealed class LicenseDefinition
{
    /// <summary>
    ///     The full license name / title
    ///     (e.g. "Creative Commons Attribution-ShareAlike 4.0 International License with Waiver").
    /// </summary>
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>Machine-readable usage restrictions for the download-gate derivation rules.</summary>
    [JsonPropertyName("restrictions")]
    public LicenseRestrictions Restrictions { get; set; } = new();
}
