/*
 * Checks that ILayoutService keeps reader and colour settings within their allowed choices. A font
 * size of 40 is capped at 32, and an unknown style or dock falls back to "lines" and "bottom". A
 * hex colour without # gains it and is upper-cased, an invalid hex is dropped to null, and an
 * accent light shade is derived.
 */
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Tests.Support;

namespace Synevan.Bible.Tests.Services;

public class PlatformServiceTests
{
    [Fact]
    public async Task ReaderAndColourSettingsKeepToWhatTheReaderCanChoose()
    {
        await using var app = new ServiceFixture();
        var layout = app.Get<ILayoutService>();
        await layout.ApplyUserPreferences(isDarkModeDefaultTheme: false);

        layout.SetReaderFontSize(40);
        layout.SetReaderStyle("columns");
        layout.SetStudyDock("left");
        layout.SetAccentColour("3366ff");
        layout.SetSecondaryColour("#12345G");

        var s = layout.Settings;
        Assert.Equal((32, "lines", "bottom"), (s.ReaderFontSize, s.ReaderStyle, s.StudyDock));
        Assert.Equal(("#3366FF", null), (s.AccentColour, s.SecondaryColour));
        Assert.NotNull(s.AccentLight);
    }
}
