/*
 * Immutable titled group of settings entries; record equality compares the array by reference.
 */
namespace Synevan.Bible.App.UI.Pages.Settings;

public sealed record SettingsGroup(string           Title,
                                   SettingsEntry[] Entries);
