namespace Synevan.Bible.Common.Settings;

/// <summary>
/// Persisted form of the user's accent choices. Each slot field carries one
/// of the swatch keys defined by <see cref="AccentPalette"/>.
/// </summary>
public sealed record AccentChoices
{
    /// <summary>Swatch key for the primary accent slot.</summary>
    public string Primary { get; init; }

    /// <summary>Swatch key for the secondary accent slot.</summary>
    public string Secondary { get; init; }

    /// <summary>Swatch key for the tertiary accent slot.</summary>
    public string Tertiary { get; init; }

    /// <summary>Light-theme override for the <see cref="Primary"/> slot.</summary>
    public string LightPrimary { get; init; }

    /// <summary>Light-theme override for the <see cref="Secondary"/> slot.</summary>
    public string LightSecondary { get; init; }

    /// <summary>Light-theme override for the <see cref="Tertiary"/> slot.</summary>
    public string LightTertiary { get; init; }

    /// <summary>
    /// Dark-theme override for the <see cref="Primary"/> slot. Independent of
    /// the light overrides.
    /// </summary>
    public string DarkPrimary { get; init; }

    /// <summary>Dark-theme override for the <see cref="Secondary"/> slot.</summary>
    public string DarkSecondary { get; init; }

    /// <summary>Dark-theme override for the <see cref="Tertiary"/> slot.</summary>
    public string DarkTertiary { get; init; }
}
