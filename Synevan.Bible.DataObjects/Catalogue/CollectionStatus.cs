namespace Synevan.Bible.DataObjects.Catalogue;

/// <summary>
///     Represents the outcome of attempting to download and validate a single collection during a sync run.
///     <para>
///         <see cref="IsOptional" /> preserves the downloadable's role
///         (required vs optional) independently of availability.
///     </para>
/// </summary>
/// <param name="Id">Unique downloadable identifier (matches <c>downloadable.id</c> in the manifest).</param>
/// <param name="Name">Human-readable display string (manifest <c>name</c> or <c>uid</c> as fallback).</param>
/// <param name="IsAvailable">
///     <see langword="true" /> if the file was downloaded (and optionally from cache).
/// </param>
/// <param name="FromCache">
///     <see langword="true" /> if the file was served from the on-disk download cache rather than a live fetch.
/// </param>
/// <param name="IsOptional">
///     Mirrors <c>downloadable.optional</c> from the manifest.
///     Optional downloads may be displayed with a distinct visual treatment in the UI.
/// </param>
/// <param name="Error">
///     Contains the exception message from a failed download attempt, or <c>null</c>.
/// </param>
public sealed record CollectionStatus(
    string         Id,
    string         Name,
    bool           IsAvailable,
    bool           FromCache,
    bool           IsOptional,
    string?        Error);
