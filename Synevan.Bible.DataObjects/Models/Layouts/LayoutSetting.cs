using System.ComponentModel;
using System.Runtime.CompilerServices;
using Synevan.Bible.Common.Settings;

namespace Synevan.Bible.DataObjects.Models.Layouts;

/// <summary>
/// One reader's layout and appearance choices, stored whole. Every setter raises
/// <see cref="PropertyChanged" /> when the value changes, which is what saves them.
/// The defaults are what the app begins with.
/// </summary>
public class LayoutSetting : INotifyPropertyChanged
{
    /// <summary>The name under which changes to the look (colours, fonts, reader) are announced.</summary>
    public const string Appearance = nameof(Appearance);

    private bool _isDarkMode, _isMenuAutoExpandEnabled, _isMainMenuOpen;
    private string? _accentColour, _secondaryColour, _tertiaryColour;
    private string? _lightPrimary, _lightSecondary, _lightTertiary;
    private string? _darkPrimary, _darkSecondary, _darkTertiary;
    private string? _accentLight, _accentDark, _accentContrast, _accentDeepLight, _accentDeepDark;
    private string _uiFont = AppFonts.DefaultUiKey;
    private string? _uiFontStack;
    private string _readerFont = AppFonts.DefaultReaderKey;
    private string? _readerFontStack = AppFonts.FindReader(AppFonts.DefaultReaderKey).Stack;
    private int _readerFontSize = AppFonts.DefaultReaderSize;
    private string _readerStyle = "lines", _readerMode = "scroll", _studyDock = "bottom";
    private bool _studyNotes = true, _redLetter = true, _showImages = true;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsDarkMode { get => _isDarkMode; set => Set(ref _isDarkMode, value); }
    public bool IsMenuAutoExpandEnabled { get => _isMenuAutoExpandEnabled; set => Set(ref _isMenuAutoExpandEnabled, value); }
    public bool IsMainMenuOpen { get => _isMainMenuOpen; set => Set(ref _isMainMenuOpen, value); }

    // The chosen colours as hex, null for the theme's own: for both phases, then the light and
    // the dark phase's own.
    public string? AccentColour { get => _accentColour; set => Set(ref _accentColour, value); }
    public string? SecondaryColour { get => _secondaryColour; set => Set(ref _secondaryColour, value); }
    public string? TertiaryColour { get => _tertiaryColour; set => Set(ref _tertiaryColour, value); }
    public string? LightPrimary { get => _lightPrimary; set => Set(ref _lightPrimary, value); }
    public string? LightSecondary { get => _lightSecondary; set => Set(ref _lightSecondary, value); }
    public string? LightTertiary { get => _lightTertiary; set => Set(ref _lightTertiary, value); }
    public string? DarkPrimary { get => _darkPrimary; set => Set(ref _darkPrimary, value); }
    public string? DarkSecondary { get => _darkSecondary; set => Set(ref _darkSecondary, value); }
    public string? DarkTertiary { get => _darkTertiary; set => Set(ref _darkTertiary, value); }

    // The accent tones built from those colours, for the page's stylesheet; null for the default.
    public string? AccentLight { get => _accentLight; set => Set(ref _accentLight, value); }
    public string? AccentDark { get => _accentDark; set => Set(ref _accentDark, value); }
    public string? AccentContrast { get => _accentContrast; set => Set(ref _accentContrast, value); }
    public string? AccentDeepLight { get => _accentDeepLight; set => Set(ref _accentDeepLight, value); }
    public string? AccentDeepDark { get => _accentDeepDark; set => Set(ref _accentDeepDark, value); }

    public string UiFont { get => _uiFont; set => Set(ref _uiFont, value); }
    public string? UiFontStack { get => _uiFontStack; set => Set(ref _uiFontStack, value); }
    public string ReaderFont { get => _readerFont; set => Set(ref _readerFont, value); }
    public string? ReaderFontStack { get => _readerFontStack; set => Set(ref _readerFontStack, value); }
    public int ReaderFontSize { get => _readerFontSize; set => Set(ref _readerFontSize, value); }

    /// <summary>"lines", "reading" or "study".</summary>
    public string ReaderStyle { get => _readerStyle; set => Set(ref _readerStyle, value); }

    /// <summary>"scroll", "paged" or "chapter".</summary>
    public string ReaderMode { get => _readerMode; set => Set(ref _readerMode, value); }

    public bool StudyNotes { get => _studyNotes; set => Set(ref _studyNotes, value); }

    /// <summary>"bottom" or "right".</summary>
    public string StudyDock { get => _studyDock; set => Set(ref _studyDock, value); }

    public bool RedLetter { get => _redLetter; set => Set(ref _redLetter, value); }
    public bool ShowImages { get => _showImages; set => Set(ref _showImages, value); }

    public void SetDarkMode(bool isDarkMode) => IsDarkMode = isDarkMode;

    private void Set<T>(ref T field, T value, [CallerMemberName] string name = "")
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
