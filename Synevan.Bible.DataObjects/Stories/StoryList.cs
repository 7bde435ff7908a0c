using System.Text.Json;
using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Stories;

/// <summary>
/// Reads <b>stories.json</b>: <c>{"stories": [{"title", "summary", "href", "imageUrl"}]}</c>.
/// </summary>
public static class StoryList
{
    /// <summary>
    /// Reads a file; picture addresses are resolved against <paramref name="fileUrl"/>, the address
    /// the file was read from, or kept as written when it is not known.
    /// <para>Unreadable means <c>null</c>: the text is empty, malformed or has no story list.</para>
    /// </summary>
    public static IReadOnlyList<Story>? Read(string? json, Uri? fileUrl)
    {
        if (string.IsNullOrWhiteSpace(json))
            return null;

        StoryFile? file;
        try { file = JsonSerializer.Deserialize<StoryFile>(json); }
        catch (JsonException) { return null; }

        if (file?.Stories is null)
            return null;

        // A story without a title or a link is dropped alone; the rest still read.
        return file.Stories
            .OfType<StoryEntry>()
            .Where(e => !string.IsNullOrWhiteSpace(e.Title) && !string.IsNullOrWhiteSpace(e.Href))
            .Select(e => new Story(e.Title!.Trim(), e.Summary?.Trim() ?? string.Empty, e.Href!.Trim(), Address(e.ImageUrl, fileUrl)))
            .ToList();
    }

    // Without the file's address a relative picture address is kept for the page to resolve;
    // with it, only an http or https address is kept.
    private static string? Address(string? address, Uri? fileUrl)
    {
        if (string.IsNullOrWhiteSpace(address))
            return null;
        if (fileUrl is null)
            return address.Trim();
        return Uri.TryCreate(fileUrl, address.Trim(), out var absolute)
               && (absolute.Scheme == Uri.UriSchemeHttps || absolute.Scheme == Uri.UriSchemeHttp)
            ? absolute.AbsoluteUri
            : null;
    }

    private sealed class StoryFile
    {
        [JsonPropertyName("stories")]
        public List<StoryEntry?>? Stories { get; set; }
    }

    private sealed class StoryEntry
    {
        [JsonPropertyName("title")]
        public string? Title { get; set; }

        [JsonPropertyName("summary")]
        public string? Summary { get; set; }

        [JsonPropertyName("href")]
        public string? Href { get; set; }

        [JsonPropertyName("imageUrl")]
        public string? ImageUrl { get; set; }
    }
}
