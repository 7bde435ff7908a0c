using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Models.Notifications;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Tests.Support;

namespace Synevan.Bible.Tests.Services;

public class PlatformServiceTests
{
    [Fact]
    public async Task LayoutSettingsAreSavedAndReadBackThroughLocalStorage()
    {
        await using var app = new ServiceFixture();
        var layout = app.Get<ILayoutService>();
        await layout.ApplyUserPreferences(isDarkModeDefaultTheme: true);
        layout.SetReaderFontSize(22);
        layout.SetReaderStyle("study");
        layout.Settings.SetDarkMode(false);

        app.NewScope();
        var again = app.Get<ILayoutService>();
        await again.ApplyUserPreferences(isDarkModeDefaultTheme: true);

        Assert.True(app.Js.LocalStorage.ContainsKey("Setting_LayoutState"));
        Assert.Equal((22, "study", false), (again.Settings.ReaderFontSize, again.Settings.ReaderStyle, again.Settings.IsDarkMode));
        Assert.NotNull(again.CurrentTheme);
    }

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

    [Fact]
    public async Task AnAddedNotificationReachesTheSubscribers()
    {
        await using var app = new ServiceFixture();
        var notifications = app.Get<INotificationService>();
        NotificationEventArgs? seen = null;
        notifications.NotificationChanged += (_, e) => seen = e;
        var notification = Notification.Info("The pack was downloaded.");

        notifications.Add(notification);

        Assert.Same(notification, seen?.Notification);
        Assert.Equal(NotificationActionType.Add, seen!.ActionType);
        Assert.Same(notification, Assert.Single(notifications.Notifications));
    }
}
