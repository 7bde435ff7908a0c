/*
 * Immutable value describing one settings item for display.
 */
namespace Synevan.Bible.App.UI.Pages.Settings;

/// <summary>
/// Available is true unless passed explicitly.
/// </summary>
public sealed record SettingsEntry(string Key,
                                   string Title,
                                   string Icon,
                                   string Description,
                                   bool   Available = true);
