/*
 * Turns a chosen accent hex into paired light-mode and dark-mode colour sets. CreateGenerated
 * rotates the primary's hue by 120 and 240 degrees to get secondary and tertiary colours.
 * EnsureContrast then shifts the lightness of most colours until each reaches a target ratio
 * against a fixed surface. After that, separately parsed secondary and tertiary colours and exact
 * per-mode overrides replace fields through record copies. All maths runs on 0–1 RGB tuples, and
 * Contrast decides both the lightness search and the white or black text. A primary that is
 * unparseable or matches the default hue yields the shared Default.
 */
namespace Synevan.Bible.Common.Settings;

/// <summary>
/// Derives an accessible MudBlazor colour set from the selected accent. The default hue stays on the
/// known-safe default logo palette; custom hues get light and dark variants whose text/accent
/// colours meet contrast against the corresponding MudBlazor paper and page surfaces.
/// </summary>
public sealed class AccentPalette
{
    /// <summary>
    /// CreateGenerated compares the canonicalised input against this case-insensitively, so
    /// "#f54e5e" also maps to Default.
    /// </summary>
    public const string DefaultHex = "#F54E5E";
    private const string LightSurface = "#FFFFFF";
    /// <summary>
    /// Dark variants are lightened against this surface, and SurfaceFor hands out the same value so
    /// callers can measure against it.
    /// </summary>
    private const string DarkSurface = "#343944";
    /// <summary>
    /// Used only by DeepFor, which requires the deep colour to pass against both white and this
    /// page tint.
    /// </summary>
    private const string LightPage = "#F4F4F6";
    /// <summary>
    /// Ratios are compared against Contrast, which runs from 1 for equal luminance to 21 for black
    /// on white; light-mode accents need 3:1 against white.
    /// </summary>
    private const double MinLightContrast = 3.0;
    private const double MinTextContrast = 4.5;
    private const double MinDarkPrimaryContrast = 4.5;
    /// <summary>
    /// Dark secondary and tertiary need 5:1 against the dark surface, a stricter target than the
    /// 4.5:1 for the dark primary.
    /// </summary>
    private const double MinDarkAccentContrast = 5.0;

    /// <summary>
    /// The first preset is the default hue, so choosing it makes Create return Default itself.
    /// </summary>
    public static IReadOnlyList<AccentPreset> Presets { get; } =
    [
        new("Coral", DefaultHex), new("Orange", "#F57C00"), new("Gold", "#F9A825"),
        new("Green", "#43A047"), new("Teal", "#00897B"), new("Blue", "#1E88E5"),
        new("Indigo", "#3F51B5"), new("Purple", "#8E24AA")
    ];

    /// <summary>
    /// Hand-picked colours are used unchanged for the default hue; here only the dark set has Deep
    /// assigned, computed from the default hex.
    /// </summary>
    public static AccentPalette Default { get; } = new(
        DefaultHex,
        new AccentColours(DefaultHex, "#F6D331", "#0B3948", "#FFFFFF"),
        new AccentColours("#F57E8C", "#F6D331", "#7CC4D8", "#FFFFFF")
        {
            Deep = DeepFor(DefaultHex)
        });

    private AccentPalette(string source, AccentColours light, AccentColours dark)
    {
        Source = source;
        Light = light;
        Dark = dark;
    }

    /// <summary>
    /// This is reference identity, so it is true only for the shared instance; Create returns that
    /// instance itself when no override applies, which keeps the check meaningful.
    /// </summary>
    public bool IsDefault => ReferenceEquals(this, Default);
    public string Source { get; }
    public AccentColours Light { get; }
    public AccentColours Dark { get; }

    /// <summary>True when the value is a valid #RRGGBB/#RGB colour.</summary>
    public static bool IsValidHex(string? value) => TryParse(value, out _);

    /// <summary>Creates light and dark MudBlazor colours from a selected hex colour.</summary>
    public static AccentPalette Create(string? hex, string? secondaryHex = null, string? tertiaryHex = null) =>
        Create(new AccentChoices { Primary = hex, Secondary = secondaryHex, Tertiary = tertiaryHex });

    /// <summary>
    /// Creates variants for primary, secondary and tertiary together. The default hue keeps the
    /// designed colours; every other accent is contrast-corrected, and exact overrides win.
    /// </summary>
    public static AccentPalette Create(AccentChoices choices)
    {
        ArgumentNullException.ThrowIfNull(choices);
        // Secondary and tertiary are parsed independently of the primary, and an unparseable value
        // is ignored so the generated colour stays.
        bool secondary = TryParse(choices.Secondary, out var secondaryRgb);
        bool tertiary = TryParse(choices.Tertiary, out var tertiaryRgb);

        var generated = CreateGenerated(choices.Primary);
        var light = generated.Light;
        var dark = generated.Dark;

        if (secondary)
        {
            // A separately chosen secondary is not hue-rotated; Variants only shifts its lightness
            // for each mode.
            var (secondaryLight, secondaryDark) = Variants(secondaryRgb);
            light = light with { Secondary = secondaryLight };
            dark = dark with { Secondary = secondaryDark };
        }
        if (tertiary)
        {
            var (tertiaryLight, tertiaryDark) = Variants(tertiaryRgb);
            light = light with { Tertiary = tertiaryLight };
            dark = dark with { Tertiary = tertiaryDark };
        }
        // Exact overrides run last, so they win over both generated and Variants colours, and they
        // are not contrast-corrected.
        light = WithExact(light, choices.LightPrimary, choices.LightSecondary, choices.LightTertiary);
        dark = WithExact(dark, choices.DarkPrimary, choices.DarkSecondary, choices.DarkTertiary);
        // With-expressions always create new records, so unchanged references mean nothing was
        // altered and the generated palette, possibly Default, is returned as is; any change
        // yields a new palette that keeps the primary's Source and is never IsDefault.
        return ReferenceEquals(light, generated.Light) && ReferenceEquals(dark, generated.Dark)
            ? generated
            : new AccentPalette(generated.Source, light, dark);
    }

    private static AccentPalette CreateGenerated(string? hex)
    {
        if (!TryParse(hex, out var selected))
        {
            return Default;
        }
        // Canonicalising first makes the #RGB and lowercase forms of the default compare equal.
        var canonical = ToHex(selected);
        if (string.Equals(canonical, DefaultHex, StringComparison.OrdinalIgnoreCase))
        {
            return Default;
        }

        // Example: #1E88E5 gives about hue 208, saturation 0.79 and lightness 0.51; secondary then
        // uses hue 328 and tertiary hue 448, which FromHsl wraps to 88.
        var (hue, saturation, lightness) = ToHsl(selected);

        var primary = EnsureContrast(FromHsl(hue, saturation, lightness), LightSurface, MinLightContrast, lighten: false);
        var secondary = EnsureContrast(FromHsl(hue + 120, Math.Clamp(saturation, 0.45, 0.70), 0.50), LightSurface, MinLightContrast, lighten: false);
        // Light tertiary is fixed at lightness 0.28 and is the one generated colour that does not
        // pass through EnsureContrast.
        var tertiary = FromHsl(hue + 240, Math.Clamp(saturation * 0.6, 0.25, 0.45), 0.28);
        // Dark primary starts from the same HSL as the light primary but is lightened until it
        // reaches 4.5:1 against the dark surface.
        var darkPrimary = EnsureContrast(FromHsl(hue, saturation, lightness), DarkSurface, MinDarkPrimaryContrast, lighten: true);
        var darkSecondary = EnsureContrast(FromHsl(hue + 120, Math.Clamp(saturation, 0.50, 0.75), 0.72), DarkSurface, MinDarkAccentContrast, lighten: true);
        var darkTertiary = EnsureContrast(FromHsl(hue + 240, Math.Clamp(saturation * 0.7, 0.35, 0.55), 0.74), DarkSurface, MinDarkAccentContrast, lighten: true);
        var lightColours = new AccentColours(ToHex(primary), ToHex(secondary), ToHex(tertiary), ContrastTextFor(primary));
        // Dark mode copies the light set's Deep value instead of computing its own.
        var darkColours = new AccentColours(ToHex(darkPrimary), ToHex(darkSecondary), ToHex(darkTertiary), ContrastTextFor(darkPrimary)) with
        {
            Deep = lightColours.Deep
        };
        return new AccentPalette(canonical, lightColours, darkColours);
    }

    private static AccentColours WithExact(
        AccentColours colours,
        string? primary,
        string? secondary,
        string? tertiary)
    {
        var result = colours;
        if (TryParse(primary, out var primaryRgb))
        {
            // An exact primary also recomputes ContrastText and Deep so they follow the new
            // colour; secondary and tertiary overrides change only their own field.
            result = result with
            {
                Primary = ToHex(primaryRgb), ContrastText = ContrastTextFor(primaryRgb), Deep = DeepFor(ToHex(primaryRgb))
            };
        }
        if (TryParse(secondary, out var secondaryRgb))
        {
            result = result with { Secondary = ToHex(secondaryRgb) };
        }
        if (TryParse(tertiary, out var tertiaryRgb))
        {
            result = result with { Tertiary = ToHex(tertiaryRgb) };
        }
        return result;
    }

    /// <summary>
    /// The light variant is darkened toward 3:1 on white and the dark variant lightened toward 5:1
    /// on the dark surface, keeping hue and saturation.
    /// </summary>
    private static (string Light, string Dark) Variants((double R, double G, double B) colour) =>
        (ToHex(EnsureContrast(colour, LightSurface, MinLightContrast, lighten: false)),
         ToHex(EnsureContrast(colour, DarkSurface, MinDarkAccentContrast, lighten: true)));

    /// <summary>The concrete surface used by the corresponding MudBlazor theme mode.</summary>
    public static string SurfaceFor(bool dark) => dark ? DarkSurface : LightSurface;

    public static double ContrastRatio(string firstHex, string secondHex)
    {
        if (!TryParse(firstHex, out var first) || !TryParse(secondHex, out var second))
        {
            // Unparseable input reports 1.0, the lowest possible ratio, so a threshold comparison
            // treats it as failing.
            return 1.0;
        }
        return Contrast(first, second);
    }

    /// <summary>A darker variant of a selected colour for sustained high-contrast reader body text.</summary>
    public static string DeepFor(string? hex)
    {
        // Invalid input comes back unchanged, or as DefaultHex when null, rather than as a derived
        // colour.
        if (!TryParse(hex, out var source) || !TryParse(LightPage, out var lightPage))
        {
            return hex ?? DefaultHex;
        }
        var white = (1.0, 1.0, 1.0);
        // Scales all three channels by factors from 1.00 down to 0.00 in 0.01 steps and returns
        // the first result that passes 4.5:1 against both white and the light page. The colour
        // keeps its channel proportions, and at factor 0 it is black, which passes both.
        for (var percent = 100; percent >= 0; percent--)
        {
            var factor = percent / 100.0;
            // Rounding through ToHex and parsing again measures the contrast of the hex actually
            // returned, not of the unrounded scale.
            var candidateHex = ToHex((source.R * factor, source.G * factor, source.B * factor));
            if (TryParse(candidateHex, out var candidate)
                && Contrast(candidate, white) >= MinTextContrast
                && Contrast(candidate, lightPage) >= MinTextContrast)
            {
                return candidateHex;
            }
        }
        return "#000000";
    }

    /// <summary>Parses #RRGGBB/#RGB into 0–1 channel values.</summary>
    private static bool TryParse(string? value, out (double R, double G, double B) rgb)
    {
        rgb = default;
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        // Whitespace and leading # characters are removed, and a three-digit form such as ABC
        // expands to AABBCC.
        var hex = value.Trim().TrimStart('#');
        if (hex.Length == 3)
        {
            hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
        }
        // NumberStyles.HexNumber accepts only hex digits, with no sign or 0x prefix, so any other
        // character fails the parse.
        if (hex.Length != 6 || !int.TryParse(hex, System.Globalization.NumberStyles.HexNumber,
                System.Globalization.CultureInfo.InvariantCulture, out var value24))
        {
            return false;
        }

        // Example: 1E88E5 splits into 0x1E, 0x88 and 0xE5, giving about 0.118, 0.533 and 0.898.
        rgb = (((value24 >> 16) & 0xFF) / 255.0, ((value24 >> 8) & 0xFF) / 255.0, (value24 & 0xFF) / 255.0);
        return true;
    }

    /// <summary>Converts 0–1 channel values back to an uppercase #RRGGBB string.</summary>
    private static string ToHex((double R, double G, double B) rgb)
    {
        // Channels are clamped before scaling, so out-of-range values saturate at 00 or FF; 0.5
        // becomes 127.5, which rounds to 128, written as 80.
        int Channel(double value) => (int)Math.Round(Math.Clamp(value, 0, 1) * 255);
        return string.Create(
            System.Globalization.CultureInfo.InvariantCulture,
            $"#{Channel(rgb.R):X2}{Channel(rgb.G):X2}{Channel(rgb.B):X2}");
    }

    /// <summary>Converts RGB channels to HSL: hue in degrees, saturation and lightness in 0–1.</summary>
    private static (double H, double S, double L) ToHsl((double R, double G, double B) rgb)
    {
        var max = Math.Max(rgb.R, Math.Max(rgb.G, rgb.B));
        var min = Math.Min(rgb.R, Math.Min(rgb.G, rgb.B));
        var lightness = (max + min) / 2;
        var delta = max - min;
        // Greys have no hue, and returning saturation 0 lets FromHsl rebuild them as equal
        // channels.
        if (delta == 0)
        {
            return (0, 0, lightness);
        }

        var saturation = lightness > 0.5 ? delta / (2 - max - min) : delta / (max + min);
        double hue;
        if (max == rgb.R)
        {
            // Adding 6 when green is below blue keeps the red-sector hue non-negative, so such
            // reds land between 300 and 360 degrees.
            hue = (rgb.G - rgb.B) / delta + (rgb.G < rgb.B ? 6 : 0);
        }
        else if (max == rgb.G)
        {
            hue = (rgb.B - rgb.R) / delta + 2;
        }
        else
        {
            hue = (rgb.R - rgb.G) / delta + 4;
        }

        return (hue * 60, saturation, lightness);
    }

    /// <summary>Converts HSL back to RGB channels.</summary>
    private static (double R, double G, double B) FromHsl(double hue, double saturation, double lightness)
    {
        double Channel(double p, double q, double t)
        {
            if (t < 0) t++;
            if (t > 1) t--;
            if (t < 1.0 / 6) return p + (q - p) * 6 * t;
            if (t < 0.5) return q;
            if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }

        // Normalises any degree value, including negatives and the values above 360 produced by
        // hue rotation, into 0–1; -30 becomes 330/360.
        var hueFraction = ((hue % 360) + 360) % 360 / 360;
        var clampedSaturation = Math.Clamp(saturation, 0, 1);
        var clampedLightness = Math.Clamp(lightness, 0, 1);
        if (clampedSaturation == 0)
        {
            return (clampedLightness, clampedLightness, clampedLightness);
        }

        // q is the upper channel bound and p the lower, and the three channels sample the hue one
        // third of a turn apart.
        var q = clampedLightness < 0.5
            ? clampedLightness * (1 + clampedSaturation)
            : clampedLightness + clampedSaturation - clampedLightness * clampedSaturation;
        var p = 2 * clampedLightness - q;
        return (Channel(p, q, hueFraction + 1.0 / 3), Channel(p, q, hueFraction), Channel(p, q, hueFraction - 1.0 / 3));
    }

    // WCAG relative luminance and contrast ratio of two colours.
    private static double Luminance((double R, double G, double B) rgb)
    {
        // Linearises an sRGB channel before it is weighted by its luminance coefficient.
        static double Linear(double c) => c <= 0.03928 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        return 0.2126 * Linear(rgb.R) + 0.7152 * Linear(rgb.G) + 0.0722 * Linear(rgb.B);
    }

    private static double Contrast((double R, double G, double B) a, (double R, double G, double B) b)
    {
        var la = Luminance(a);
        var lb = Luminance(b);
        // The 0.05 offsets keep the ratio finite for black; black against white gives 1.05 / 0.05
        // = 21.
        return (Math.Max(la, lb) + 0.05) / (Math.Min(la, lb) + 0.05);
    }

    /// <summary>
    /// Nudges a colour in lightness until it contrasts with the background enough (lighter for a
    /// dark background, darker for a light one), while preserving hue and saturation.
    /// </summary>
    private static (double R, double G, double B) EnsureContrast(
        (double R, double G, double B) colour, string backgroundHex, double minimum, bool lighten)
    {
        if (!TryParse(backgroundHex, out var background))
        {
            return colour;
        }

        var (hue, saturation, lightness) = ToHsl(colour);
        var result = colour;
        // Capped at 50 steps of 0.02, which covers the whole 0–1 lightness range, so the loop
        // always stops; a colour that cannot reach the minimum is returned at the clamped extreme.
        for (var i = 0; i < 50 && Contrast(result, background) < minimum; i++)
        {
            lightness = Math.Clamp(lightness + (lighten ? 0.02 : -0.02), 0, 1);
            result = FromHsl(hue, saturation, lightness);
        }
        return result;
    }

    /// <summary>White text on a colour that contrasts enough with white, black text otherwise.</summary>
    private static string ContrastTextFor((double R, double G, double B) colour) =>
        Contrast(colour, (1, 1, 1)) >= 3.0 ? LightSurface : "#000000";
}

/// <summary>
/// Pairs a display name with a hex value for the Presets list.
/// </summary>
public sealed record AccentPreset(string Name, string Hex);
