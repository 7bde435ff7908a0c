using MudBlazor;

namespace Synevan.Bible.App.UI.Pages.Settings;

/// <summary>
/// The groups and entries the settings hub lists, in order. Each key is the "/settings/{Section}"
/// value SettingsPage opens, so a key without a panel there opens with only its header.
/// </summary>
public static class SettingsCatalogue
{
    public static IEnumerable<SettingsGroup> Groups { get; } =
    [
        new("Reading",
        [
            new("versions", "Bible versions", Icons.Material.Filled.MenuBook, "Download versions to read offline"),
            new("reading", "Reading", Icons.Material.Filled.FormatSize, "Text font, size and layout"),
        ]),
        new("App",
        [
            new("appearance", "Appearance", Icons.Material.Filled.Palette, "Dark mode, app font and colours"),
            new("data", "Data and storage", Icons.Material.Filled.Storage, "Back up notes and highlights, history, study notes"),
            new("about", "About", Icons.Material.Filled.Info, "Version and credits"),
        ]),
    ];
}
