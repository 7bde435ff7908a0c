namespace Synevan.Bible.App.UI.Pages.Bible;

/// <summary>
///     What the reader is told to open: a reference, a translation and
///     the verse to scroll to.
/// </summary>
public sealed record ReaderLink(string? Ref, string? Version, int? At)
{
    /// <summary>True when neither a reference nor a translation was given.</summary>
    public bool IsEmpty => string.IsNullOrWhiteSpace(Ref) && string.IsNullOrWhiteSpace(Version);
}
