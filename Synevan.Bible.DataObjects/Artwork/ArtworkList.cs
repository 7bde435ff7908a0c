using System.Text.Json;

namespace Synevan.Bible.DataObjects.Artwork;

/// <summary>
/// Reads <b>artwork.json</b>, which lists the pictures the artwork module may
/// show and where it may show them: a whole book, a chapter, or a range of
/// verses within one.
/// </summary>
public static partial class ArtworkList
{
    /// <summary>The only schema version this reads; anything else is refused whole.</summary>
    public const int SchemaVersion = 1;

    /// <summary>
    /// Warm stone - the colour a picture takes when the file gives none, or
    /// one that is not a hex colour.
    /// </summary>
    public const string DefaultColour = "#8a6d4b";

    /// <summary>
    /// Reads a file and resolves every location against <paramref name="fileUrl"/>,
    /// the address the file itself was read from.
    ///
    /// <para>
    /// Unreadable means <c>null</c>: the text is empty, malformed, has no
    /// image list, or carries an unrecognised schema version.
    /// </para>
    /// </summary>
    public static ArtworkIndex? Read(string? json, Uri fileUrl)
    {
        ArgumentNullException.ThrowIfNull(fileUrl);

        // Whitespace-only text counts as unreadable, not as an empty list.
        if (string.IsNullOrWhiteSpace(json))
            return null;

        ArtworkFile? file;
        try { file = JsonSerializer.Deserialize<ArtworkFile>(json); }
        catch (JsonException) { return null; }

        // A missing schemaVersion fails this check as well as a wrong one, so an unversioned file
        // is refused.
        if (file?.Images is null || file.SchemaVersion != SchemaVersion)
            return null;

        // Ids are shared between images and covers, so a cover reusing an image's id is dropped,
        // as is any repeat within one list.
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var images = file.Images.Select(e => ToImage(e, fileUrl, ids)).OfType<ArtworkImage>().ToList();

        // One cover per book, at most - the first the file gives for it.
        // An entry naming a chapter is not a cover.
        var books = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Entries naming a chapter are filtered out before ToImage, so they never claim an id
        // either.
        var covers = (file.Covers ?? [])
            .Where(e => e?.Chapter is null)
            .Select(e => ToImage(e, fileUrl, ids))
            .OfType<ArtworkImage>()
            .Where(c => books.Add(c.Place.Book))
            .ToList();

        return new ArtworkIndex(images, covers: covers);
    }

    /// <summary>
    /// An entry failing any check is dropped alone; the rest of the file still reads.
    /// </summary>
    private static ArtworkImage? ToImage(ArtworkEntry entry, Uri fileUrl, HashSet<string> ids)
    {
        // The id is only added to the set once every earlier check has passed, so a rejected entry
        // never blocks a later one with the same id.
        if (entry is null
            || string.IsNullOrWhiteSpace(entry.Id)
            || string.IsNullOrWhiteSpace(entry.Title)
            || string.IsNullOrWhiteSpace(entry.Book)
            || entry.Width <= 0
            || entry.Height <= 0

            // Chapters count from 1, and a verse needs a chapter to sit in.
            || (entry.Chapter is <= 0 || (entry.Chapter is null && entry.Verse is not null))

            // Verses count from 1, and a range may not end before it starts.
            || entry.Verse is <= 0
            || (entry.Verse is { } start && entry.VerseEnd is { } end && end < start)
            || Address(entry.Src, fileUrl) is not { } src
            || !ids.Add(entry.Id.Trim()))
        {
            // Ids are checked trimmed, as they are stored, so " a" after "a" is a duplicate.
            return null;
        }

        // Books are stored lower-case and trimmed, so look-ups by book always match despite the
        // file's casing.
        return new ArtworkImage(
            Id: entry.Id.Trim(),
            Place: new ArtworkPlace(
                entry.Book.Trim().ToLowerInvariant(),
                entry.Chapter,
                entry.Verse,
                entry.Verse is not null ? entry.VerseEnd ?? entry.Verse : null,
                entry.Title.Trim()),
            Width: entry.Width,
            Height: entry.Height,
            Colour: entry.Colour is { } colour && HexColour().IsMatch(colour)
                ? colour
                : DefaultColour,
            Src: src,
            Thumb: Address(entry.Thumb, fileUrl) ?? src);
    }

    // An http or https address, resolved against the file's own - or nothing.
    private static string? Address(string? address, Uri fileUrl) =>
        !string.IsNullOrWhiteSpace(address)
        && Uri.TryCreate(fileUrl, address.Trim(), out var absolute)
        && absolute.Scheme is var scheme
        && (scheme == Uri.UriSchemeHttps || scheme == Uri.UriSchemeHttp)
            ? absolute.AbsoluteUri
            : null;

    /// <summary>
    /// Accepts only #rgb or #rrggbb; an alpha channel or a missing # falls back to the default
    /// colour.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^#(?:[0-9a-fA-F]{3}|[0-9a-fA-F]{6})$")]
    private static partial System.Text.RegularExpressions.Regex HexColour();
}
