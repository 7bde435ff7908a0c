using MudBlazor;

namespace Synevan.Bible.Common.Settings;

/// <summary>
/// The app's names, and the MudBlazor theme built from an accent palette and a UI font.
/// </summary>
public static class ThemeProvider
{
    public static string AppName => "Synevan Bible App";

    /// <summary>The short name, which heads every page title.</summary>
    public static string AppSmallName => "Synevan Bible";

    /// <summary>The theme the app starts with: the default accent and UI font.</summary>
    public static MudTheme Current { get; } =
        Create(AccentPalette.Default, AppFonts.FindUi(AppFonts.DefaultUiKey).Families);

    /// <summary>
    /// A theme whose light and dark palettes take the accent's colours, on the surfaces the accent
    /// was contrast-checked against, and whose text uses <paramref name="fontFamilies" />.
    /// </summary>
    public static MudTheme Create(AccentPalette accent, IReadOnlyList<string> fontFamilies)
    {
        ArgumentNullException.ThrowIfNull(accent);
        ArgumentNullException.ThrowIfNull(fontFamilies);

        return new MudTheme
        {
            PaletteLight = new PaletteLight
            {
                Primary = accent.Light.Primary,
                PrimaryContrastText = accent.Light.ContrastText,
                Secondary = accent.Light.Secondary,
                Tertiary = accent.Light.Tertiary,
                Surface = AccentPalette.SurfaceFor(dark: false)
            },
            PaletteDark = new PaletteDark
            {
                Primary = accent.Dark.Primary,
                PrimaryContrastText = accent.Dark.ContrastText,
                Secondary = accent.Dark.Secondary,
                Tertiary = accent.Dark.Tertiary,
                Surface = AccentPalette.SurfaceFor(dark: true)
            },
            Typography = new Typography
            {
                Default = new DefaultTypography { FontFamily = [.. fontFamilies] }
            }
        };
    }
}
