/*
 * Declares the reader's appearance and reading preferences. It gives read-only views of the
 * current settings, theme and accent palette, and one setter for each preference. It also declares
 * an event carrying MajorUpdateEventArgs.
 */
using MudBlazor;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Models.Layouts;

namespace Synevan.Bible.Interfaces.Services;

/// <summary>
/// The reader's layout, theme and reading settings, kept on the device.
/// </summary>
public interface ILayoutService
{
    event EventHandler<MajorUpdateEventArgs> MajorUpdateOccurred;

    LayoutSetting Settings { get; }

    MudTheme CurrentTheme { get; }

    AccentPalette Accent { get; }

    Task ApplyUserPreferences(bool isDarkModeDefaultTheme);

    void SetBaseTheme(MudTheme theme);

    void SetAccentColour(string? hex);

    void SetSecondaryColour(string? hex);

    void SetTertiaryColour(string? hex);

    /// <summary>
    /// Unlike the three single-colour setters above, this one names both a colour mode and a role.
    /// ResetColours likewise acts on one whole mode.
    /// </summary>
    void SetColour(ColourMode mode, ColourRole role, string? hex);

    void ResetColours(ColourMode mode);

    void SetUiFont(string key);

    void SetReaderFont(string key);

    void SetReaderFontSize(int pixels);

    void SetReaderStyle(string style);

    void SetStudyNotes(bool on);

    void SetStudyDock(string dock);

    void SetReaderMode(string mode);

    void SetRedLetter(bool on);

    void SetShowImages(bool on);

    void ResetAppearance();
}
