namespace Synevan.Bible.App.UI.Components.Reader;

/// <summary>
/// Lightweight book reference for navigation — just the data needed to build a URL.
/// </summary>
/// <param name="Code">3-letter book code, e.g. "GEN".</param>
/// <param name="Name">Display name, e.g. "Genesis".</param>
public sealed record BookEntry(string Code, string Name);
