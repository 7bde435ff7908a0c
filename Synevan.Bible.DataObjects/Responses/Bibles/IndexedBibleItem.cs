using System.ComponentModel.DataAnnotations;

namespace Synevan.Bible.DataObjects.Responses.Bibles;

/// <summary>One stored value in the browser's "Bible" IndexedDB store.</summary>
public class IndexedBibleItem
{
    /// <summary>The store key, "{group}-{key}".</summary>
    [Key]
    public string Id { get; set; } = string.Empty;

    /// <summary>The group the value was saved under, as its Id alone cannot tell.</summary>
    public string? Group { get; set; }

    public string? Value { get; set; }
}
