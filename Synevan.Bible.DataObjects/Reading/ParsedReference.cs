namespace Synevan.Bible.DataObjects.Reading;

/// <summary>
/// A link code read back by <see cref="VerseReference.Parse"/>.
/// </summary>
/// <param name="Book">The book code, lowercased.</param>
/// <param name="Chapter">The one-based chapter.</param>
/// <param name="Verses">The verses, sorted and distinct; empty means the whole chapter.</param>
public sealed record ParsedReference(string Book, int Chapter, IReadOnlyList<int> Verses);
