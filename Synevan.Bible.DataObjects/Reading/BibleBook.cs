namespace Synevan.Bible.DataObjects.Reading;

/// <summary>
/// One book of a translation, ready to read.
/// </summary>
/// <param name="Code">The book code, as it was asked for.</param>
/// <param name="Name">The book's display name.</param>
/// <param name="Passages">The sanitised HTML of each entry of the book file, in file order.</param>
/// <param name="VerseCounts">For each passage, one less than the number of items it holds (never below 0).</param>
public sealed record BibleBook(string Code, string Name, IReadOnlyList<string> Passages, IReadOnlyList<int> VerseCounts);

/// <summary>
/// The outcome of loading a book.
/// </summary>
/// <param name="Book">The book, or null when it could not be loaded.</param>
/// <param name="Cached">Whether the book came from this device rather than the network.</param>
/// <param name="Message">A message for the reader, when the book could not be loaded.</param>
public sealed record BookLoadResult(BibleBook? Book, bool Cached, string? Message);
