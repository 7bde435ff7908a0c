namespace Synevan.Bible.DataObjects.Packs;

/// <summary>What we know about an installed translation pack: what it contains, how big it is, and the
/// server validators from its last download.</summary>
/// <param name="InstalledAt">When the pack was installed.</param>
/// <param name="Books">The books this pack contains.</param>
/// <param name="Bytes">Size of the pack in bytes.</param>
/// <param name="Validators">Server validators from the last download, or null.</param>
public sealed record PackInfo(
    DateTimeOffset InstalledAt,
    IReadOnlyList<string> Books,
    long Bytes,
    IReadOnlyDictionary<string, string>? Validators = null);
