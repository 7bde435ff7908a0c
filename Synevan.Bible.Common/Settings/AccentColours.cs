namespace Synevan.Bible.Common.Settings;

/// <summary>
/// Colour tokens that an accent swatch resolves to.
/// </summary>
/// <param name="Primary">Primary accent hex (e.g. "#1B6EC2").</param>
/// <param name="Secondary">Secondary accent colour.</param>
/// <param name="Tertiary">Tertiary accent colour.</param>
/// <param name="ContrastText">Text/icon colour rendered on top of Primary.</param>
public sealed record AccentColours(
    string Primary,
    string Secondary,
    string Tertiary,
    string ContrastText)
{
    /// <summary>
    /// Stroke-legible colour for this swatch. Computed from
    /// <see cref="Primary"/> via <see cref="AccentPalette.DeepFor"/> at
    /// construction time so callers do not need to remember to ask.
    /// </summary>
    public string Deep { get; init; } = AccentPalette.DeepFor(Primary);
}
