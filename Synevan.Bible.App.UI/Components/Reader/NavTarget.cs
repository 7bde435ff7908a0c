namespace Synevan.Bible.App.UI.Components.Reader;

/// <summary>A spot to navigate to: book, chapter and optionally a verse.</summary>
public sealed record NavTarget(string Book, int Chapter, int? Verse);
