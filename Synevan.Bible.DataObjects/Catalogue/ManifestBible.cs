using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue;

/// <summary>
///     One translation as a collection manifest lists it: its names, its copyright and licences,
///     the books it carries and how each kind of host may deliver it.
/// </summary>
public sealed class ManifestBible
{
    [JsonPropertyName("name")]
    public ManifestName Name { get; set; } = new();

    [JsonPropertyName("year")]
    public int? Year { get; set; }

    /// <summary>"rtl" for right-to-left text; anything else reads left-to-right.</summary>
    [JsonPropertyName("direction")]
    public string? Direction { get; set; }

    [JsonPropertyName("copyright")]
    public ManifestCopyright Copyright { get; set; } = new();

    [JsonPropertyName("tags")]
    public List<string> Tags { get; set; } = [];

    [JsonPropertyName("books_ot")]
    public BookSelection BooksOt { get; set; } = BookSelection.NoBooks;

    [JsonPropertyName("books_nt")]
    public BookSelection BooksNt { get; set; } = BookSelection.NoBooks;

    /// <summary>Books that are published only in part.</summary>
    [JsonPropertyName("partial")]
    public List<string>? Partial { get; set; }

    /// <summary>Per-host delivery rules; null leaves the choice to the collection's access level.</summary>
    [JsonPropertyName("delivery")]
    public ManifestDelivery? Delivery { get; set; }
}

/// <summary>Who holds the rights to a translation, and the licences it is given under.</summary>
public sealed class ManifestCopyright
{
    /// <summary>Every licence that applies; the translation is bound by all of them together.</summary>
    [JsonPropertyName("licenses")]
    public List<ManifestLicenseReference> Licenses { get; set; } = [];

    [JsonPropertyName("attribution")]
    public string Attribution { get; set; } = string.Empty;

    [JsonPropertyName("attribution_url")]
    public string AttributionUrl { get; set; } = string.Empty;
}

/// <summary>
///     One licence of a translation: a key into the manifest's licences, or the terms given inline.
/// </summary>
public sealed class ManifestLicenseReference
{
    [JsonPropertyName("key")]
    public string? Key { get; set; }

    [JsonPropertyName("inline")]
    public LicenseRestrictions? Inline { get; set; }
}

/// <summary>How each kind of host may deliver a translation; a host left out has no rule.</summary>
public sealed class ManifestDelivery
{
    [JsonPropertyName("web")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public DeliveryPolicy? Web { get; set; }

    [JsonPropertyName("app")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public DeliveryPolicy? App { get; set; }

    [JsonPropertyName("production")]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public DeliveryPolicy? Production { get; set; }

    /// <summary>The rule for <paramref name="host" />, or null when the manifest gives none.</summary>
    public DeliveryPolicy? For(HostKind host) => host switch
    {
        HostKind.Web => Web,
        HostKind.App => App,
        HostKind.Production => Production,
        _ => null
    };
}
