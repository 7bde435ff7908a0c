using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using MudBlazor;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.DataObjects.Configs;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Models.Layouts;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Services.Base;

namespace Synevan.Bible.Services.Platform
{
    /// <summary>
    /// Keeps one reader's layout and appearance settings, persists them under the
    /// "Setting_LayoutState" key and rebuilds the MudTheme from the chosen colours and UI font.
    /// </summary>
    public class LayoutService : BaseStorageService<LayoutService>, ILayoutService
    {
        // The settings for the LayoutService
        private LayoutSetting _layoutSetting = new();

        public LayoutService(ILogger<LayoutService> logger, ILocalStorageService localStorage, IOptions<StateSetting> stateOptions) : base(logger, localStorage, stateOptions, "Setting_LayoutState")
		{

		}

        #region Events

        // Events to notify MainLayout
        public event EventHandler<MajorUpdateEventArgs> MajorUpdateOccurred;

        #endregion

        public LayoutSetting Settings => _layoutSetting;

        #region Theme

        // The current MudTheme - rebuilt whenever the accent colour changes
        public MudTheme CurrentTheme { get; private set; }

        // The accent palette built from the colours the reader has chosen - the primary, secondary
        // and tertiary colour, and their light and dark phase variants.
        public AccentPalette Accent => AccentPalette.Create(new AccentChoices
        {
            Primary = _layoutSetting.AccentColour,
            Secondary = _layoutSetting.SecondaryColour,
            Tertiary = _layoutSetting.TertiaryColour,
            LightPrimary = _layoutSetting.LightPrimary,
            LightSecondary = _layoutSetting.LightSecondary,
            LightTertiary = _layoutSetting.LightTertiary,
            DarkPrimary = _layoutSetting.DarkPrimary,
            DarkSecondary = _layoutSetting.DarkSecondary,
            DarkTertiary = _layoutSetting.DarkTertiary
        });

        #endregion

        #region Methods

        public async Task ApplyUserPreferences(bool isDarkModeDefaultTheme)
        {
            try
            {
                Logger.LogDebug("ApplyUserPreferences :: Start");

                var hasSavedSettings = false;

                try
                {
                    // A read failure is logged and treated as no saved settings, so the defaults
                    // below are written over whatever was stored.
                    var savedSettings = await LocalStorageGetAsync<LayoutSetting>(SettingsKey);

                    if (savedSettings != null)
                    {
                        hasSavedSettings = true;
                        _layoutSetting = savedSettings;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "ApplyUserPreferences : Error");
                }

                // Create default settings if nothing was saved
                if (!hasSavedSettings)
                {
                    // A new settings object starts with only the dark mode taken from the caller;
                    // every other field keeps the defaults of LayoutSetting.
                    _layoutSetting = new LayoutSetting
                    {
                        IsDarkMode = isDarkModeDefaultTheme
                    };

                    // Save the default settings
                    await SaveSettings(_layoutSetting);
                }

                // Wire up the settings changed event handler
                _layoutSetting.PropertyChanged -= Settings_PropertyChanged;
                // Removing the handler before adding it keeps it to one subscription when this
                // runs more than once on the same settings object.
                _layoutSetting.PropertyChanged += Settings_PropertyChanged;

                // The stored accent tones come from the current colour choices, so they are
                // refreshed before the theme is built from the same palette.
                StoreAccent();
                // The theme is rebuilt without its own notice because the dark mode notice below
                // already tells the layout to redraw.
                RebuildTheme(notify: false);
                OnMajorUpdateOccured(nameof(LayoutSetting.IsDarkMode));

                Logger.LogDebug("ApplyUserPreferences :: StateSetting Setup");
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ApplyUserPreferences :: Error");
                // Rethrown so the caller sees a start-up failure, after it has been logged.
                throw;
            }
            finally
            {
                Logger.LogDebug("ApplyUserPreferences :: End");
            }
        }

        /// <summary>
        /// Replaces the theme wholesale and raises the notice under the CurrentTheme name; the
        /// accent and font settings are not applied here.
        /// </summary>
        public void SetBaseTheme(MudTheme theme)
        {
            CurrentTheme = theme;
            OnMajorUpdateOccured(nameof(CurrentTheme));
        }

        // Sets the accent (the light primary) colour. An empty or invalid value, or the default one,
        // turns the accent off, so the theme uses its own primary colour.
        public void SetAccentColour(string? hex) => SetColour(ColourMode.Light, ColourRole.Primary, hex);

        // Sets the secondary colour. Empty turns it off again, so the theme's own secondary colour is used.
        public void SetSecondaryColour(string? hex) => SetColour(ColourMode.Light, ColourRole.Secondary, hex);

        // Sets the tertiary colour. Empty turns it off again.
        public void SetTertiaryColour(string? hex) => SetColour(ColourMode.Light, ColourRole.Tertiary, hex);

        // Fixes one colour role in one colour mode - the common path for the colour fields a settings
        // screen lets a reader pick, the primary, the secondary and the tertiary, in the light and
        // the dark colour phase alike. An empty value turns it back off, so that mode's own defaults
        // are used again.
        public void SetColour(ColourMode mode, ColourRole role, string? hex)
        {
            // Anything that is null or fails the hex check becomes null, which means "not set" for
            // that colour role.
            var value = hex != null && AccentPalette.IsValidHex(hex) ? Normalise(hex) : null;

            // The light primary at its own light default is not a customisation at all, it is the
            // default, so it is stored as nothing and the colour field stays empty. A secondary
            // fixed to a chosen value is a customisation in its own right, even one the theme
            // would have produced itself, so it is kept as chosen.
            if (mode == ColourMode.Light &&
                role == ColourRole.Primary &&
                AccentPalette.Create(value).IsDefault)
            {
                value = null;
            }

            // Setting a property on the settings object raises PropertyChanged, which saves the
            // settings when AutoSave is on.
            switch (mode)
            {
                case ColourMode.Light:
                    switch (role)
                    {
                        case ColourRole.Primary: _layoutSetting.AccentColour = value; break;
                        case ColourRole.Secondary: _layoutSetting.SecondaryColour = value; break;
                        case ColourRole.Tertiary: _layoutSetting.TertiaryColour = value; break;
                    }
                    break;

                case ColourMode.LightPhase:
                    switch (role)
                    {
                        case ColourRole.Primary: _layoutSetting.LightPrimary = value; break;
                        case ColourRole.Secondary: _layoutSetting.LightSecondary = value; break;
                        case ColourRole.Tertiary: _layoutSetting.LightTertiary = value; break;
                    }
                    break;

                case ColourMode.Dark:
                    switch (role)
                    {
                        case ColourRole.Primary: _layoutSetting.DarkPrimary = value; break;
                        case ColourRole.Secondary: _layoutSetting.DarkSecondary = value; break;
                        case ColourRole.Tertiary: _layoutSetting.DarkTertiary = value; break;
                    }
                    break;
            }

            // The stored accent tones are recomputed before the theme, since the theme reads the
            // same palette.
            StoreAccent();
            RebuildTheme(notify: true);
        }

        // Clears all the colours of one colour mode back to the theme's own defaults.
        public void ResetColours(ColourMode mode)
        {
            ClearColours(mode);

            StoreAccent();
            RebuildTheme(notify: true);
        }

        // Sets the app-wide font - the look of the whole app though, not the reader, which has a
        // font of its own.
        public void SetUiFont(string key)
        {
            // The key is stored as FindUi returns it rather than as passed in, so the stored value
            // follows what FindUi resolves.
            var font = AppFonts.FindUi(key);
            _layoutSetting.UiFont = font.Key;
            // The built-in Montserrat needs no font stack of its own; every other face stores its stack.
            _layoutSetting.UiFontStack = font.Key == AppFonts.DefaultUiKey ? null : font.Stack;
            RebuildTheme(notify: true);
        }

		/// <summary>
		/// Sets the reader's font - apart from the look of the app itself.
		/// </summary>
		public void SetReaderFont(string key)
		{
			// Only the appearance notice is raised; the MudTheme is not rebuilt because the reader
			// font is not part of it.
			var font = AppFonts.FindReader(key);
			_layoutSetting.ReaderFont = font.Key;
            _layoutSetting.ReaderFontStack = font.Stack;
			OnMajorUpdateOccured(nameof(LayoutSetting.Appearance));
		}

		/// <summary>
		/// Sets the reader's text size in pixels, clamped to a sensible range.
		/// </summary>
		public void SetReaderFontSize(int pixels)
		{
            // Sizes outside 14 to 32 pixels are pulled to the nearest end, so 10 becomes 14 and 40
            // becomes 32.
            _layoutSetting.ReaderFontSize = Math.Clamp(pixels, AppFonts.MinReaderSize, AppFonts.MaxReaderSize);
			OnMajorUpdateOccured(nameof(LayoutSetting.Appearance));
		}

		/// <summary>
		/// Sets the reader's style - "lines" for the verse-per-line layout, "reading" for
		/// flowing text, or "study".
		/// </summary>
		public void SetReaderStyle(string style)
		{
            // Any value other than "reading" or "study", including null, falls back to "lines".
            _layoutSetting.ReaderStyle = style is "reading" or "study"
                ? style : "lines";
			OnMajorUpdateOccured(nameof(LayoutSetting.Appearance));
		}

		/// <summary>
		/// Turns the study view's notes lane on or off. Off, the study view shows the passage alone.
		/// </summary>
		public void SetStudyNotes(bool on)
		{
			_layoutSetting.StudyNotes = on;
			OnMajorUpdateOccured(nameof(LayoutSetting.Appearance));
		}

		/// <summary>
		/// Puts the study view's notes lane at the bottom or down one side.
		/// </summary>
		public void SetStudyDock(string dock)
		{
			// Only "right" is kept; anything else, including null, becomes "bottom".
			_layoutSetting.StudyDock = dock == "right" ? dock : "bottom";
			OnMajorUpdateOccured(nameof(LayoutSetting.Appearance));
		}

		/// <summary>
		/// Sets how the reader moves between pages - a long scroll, pages, or a chapter at a time.
		/// </summary>
		public void SetReaderMode(string mode)
		{
            // Any value other than "paged" or "chapter" falls back to "scroll".
            _layoutSetting.ReaderMode = mode is "paged" or "chapter"
                ? mode : "scroll";
			OnMajorUpdateOccured(nameof(LayoutSetting.Appearance));
		}

		/// <summary>
		/// Turns the red letter text on or off - the words Jesus spoke shown in red.
		/// </summary>
		public void SetRedLetter(bool on)
		{
			_layoutSetting.RedLetter = on;
			OnMajorUpdateOccured(nameof(LayoutSetting.Appearance));
		}

		/// <summary>
		/// Turns the reader's images on or off.
		/// </summary>
		public void SetShowImages(bool on)
		{
			_layoutSetting.ShowImages = on;
			OnMajorUpdateOccured(nameof(LayoutSetting.Appearance));
		}

		/// <summary>
		/// Puts the look back to what the app began with - no custom colours, the default
		/// fonts, 18 pixels of text and red letter text on.
		/// </summary>
		public void ResetAppearance()
        {
            ClearColours(ColourMode.Light);
            ClearColours(ColourMode.LightPhase);
            ClearColours(ColourMode.Dark);
            StoreAccent();

            _layoutSetting.UiFont = AppFonts.DefaultUiKey;
            _layoutSetting.UiFontStack = null;
            _layoutSetting.ReaderFont = AppFonts.DefaultReaderKey;
            // The reader font stack is looked up rather than cleared, unlike the UI font stack,
            // because every reader face stores its stack.
            _layoutSetting.ReaderFontStack = AppFonts.FindReader(AppFonts.DefaultReaderKey).Stack;
            _layoutSetting.ReaderFontSize = AppFonts.DefaultReaderSize;
            _layoutSetting.RedLetter = true;
            _layoutSetting.ShowImages = true;
            _layoutSetting.ReaderStyle = "lines";
            _layoutSetting.ReaderMode = "scroll";
            _layoutSetting.StudyNotes = true;
            _layoutSetting.StudyDock = "bottom";
            // One rebuild at the end covers both the colour and font changes above.
            RebuildTheme(notify: true);
        }

        // Tidies up what the reader typed, adding the # and making the letters upper case.
        private static string Normalise(string hex) =>
            hex.StartsWith('#') ? hex.ToUpperInvariant() : "#" + hex.ToUpperInvariant();

        // Takes one colour mode's colours back to the defaults, so the theme's own are used.
        private void ClearColours(ColourMode mode)
        {
            // Chained assignment sets all three roles to null in one statement.
            switch (mode)
            {
                case ColourMode.Light:
                    _layoutSetting.AccentColour =
                        _layoutSetting.SecondaryColour =
                        _layoutSetting.TertiaryColour = null;
                    break;

                case ColourMode.LightPhase:
                    _layoutSetting.LightPrimary =
                        _layoutSetting.LightSecondary =
                        _layoutSetting.LightTertiary = null;
                    break;

                case ColourMode.Dark:
                    _layoutSetting.DarkPrimary =
                        _layoutSetting.DarkSecondary =
                        _layoutSetting.DarkTertiary = null;
                    break;
            }
        }

        // Writes the built accent palette's primary, contrast and deep tones for the light and
        // dark phase back into the settings, or clears them when the accent is the default.
        private void StoreAccent()
        {
            var accent = Accent;

            // A default accent clears every stored tone, so nothing stale from an earlier accent
            // stays in the settings.
            _layoutSetting.AccentLight = accent.IsDefault ? null : accent.Light.Primary;
            _layoutSetting.AccentDark = accent.IsDefault ? null : accent.Dark.Primary;
            _layoutSetting.AccentContrast = accent.IsDefault ? null : accent.Light.ContrastText;
            _layoutSetting.AccentDeepLight = accent.IsDefault ? null : accent.Light.Deep;
            _layoutSetting.AccentDeepDark = accent.IsDefault ? null : accent.Dark.Deep;
        }

        // Builds the MudTheme from the accent and the current UI font and stores it, and optionally
        // tells MainLayout that the appearance changed.
        private void RebuildTheme(bool notify)
        {
            var font = AppFonts.FindUi(_layoutSetting.UiFont);
            CurrentTheme = ThemeProvider.Create(Accent, font.Families);

            if (notify)
            {
                OnMajorUpdateOccured(nameof(LayoutSetting.Appearance));
            }
        }

        private void OnMajorUpdateOccured(string propertyName)
        {
            // The handler is copied first so a subscriber leaving between the check and the call
            // cannot cause a null call.
            var handler = MajorUpdateOccurred;
            handler?.Invoke(this, new MajorUpdateEventArgs(propertyName));
        }

        #endregion

        #region Events

        // Handler for when any setting changes
        // Raise the MajorUpdateOccurred event back to the ApplicationLayout
        private async void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three properties raise a notice here; appearance changes raise their own
            // from the setters.
            switch (e.PropertyName)
            {
                case nameof(LayoutSetting.IsDarkMode):
                case nameof(LayoutSetting.IsMenuAutoExpandEnabled):
                case nameof(LayoutSetting.IsMainMenuOpen):
                    OnMajorUpdateOccured(e.PropertyName);
                    break;
			}

			// Save the settings
			if (AutoSave){
				// async void: an exception thrown by the save is not returned to the code that
				// raised PropertyChanged.
				await SaveSettings(_layoutSetting);
			}
		}

        #endregion
    }
}
