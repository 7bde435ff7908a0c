using System.Globalization;

namespace Synevan.Bible.DataObjects.Study;

/// <summary>
/// A cross-reference target: a book, a chapter and verse, and the span's end. A reference
/// naming a single verse ends where it begins; a wider one runs through the end verse.
/// </summary>
public sealed record VerseCrossReference(
  string Book,
  int Chapter,
  int Verse,
  int EndChapter,
  int EndVerse)
{
  /// <summary>
  /// A target from the pieces of a cross-reference: the book code and either two numbers,
  /// the chapter and verse, or four, adding the end chapter and verse. The end defaults to
  /// the start.
  /// </summary>
  public static VerseCrossReference? From(string book, IReadOnlyList<int> numbers)
  {
    ArgumentNullException.ThrowIfNull(numbers);

    if (string.IsNullOrWhiteSpace(book) || (numbers.Count != 2 && numbers.Count != 4) ||
        numbers[0] < 1 || numbers[1] < 1)
      return null;

    var endChapter = numbers.Count == 4 ? numbers[2] : numbers[0];
    var endVerse = numbers.Count == 4 ? numbers[3] : numbers[1];
    // An end before the start, as in 3:16 through 2:5, collapses to the single start verse instead
    // of being rejected.
    if (endChapter < numbers[0] || (endChapter == numbers[0] && endVerse < numbers[1]))
    {
      endChapter = numbers[0];
      endVerse = numbers[1];
    }
    // The book code is stored lowercased, so "JHN" and "jhn" compare equal.
    return new VerseCrossReference(
      book.ToLowerInvariant(), numbers[0], numbers[1], endChapter, endVerse);
  }

  /// <summary>
  /// A target from a commentary entry's reference tail, "43,3,16": the book code, then the
  /// chapter, the verse (1 when only a chapter is given), and an optional end chapter and
  /// verse.
  /// </summary>
  public static VerseCrossReference? Parse(string value)
  {
    var parts = (value ?? string.Empty).Split(',');
    var numbers = new List<int>();
    for (var i = 1; i < parts.Length; i++)
    {
      // NumberStyles.None refuses signs, spaces and separators, so " 3" or "-3" makes the whole
      // reference unparseable.
      if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture,
            out var parsed))
        return null;

      numbers.Add(parsed);
    }
    // A chapter-only tail such as "19,23" becomes chapter 23, verse 1. Three numbers, as in
    // "43,3,16,4", reach From as an odd count and are rejected.
    if (numbers.Count == 1)
      numbers.Add(1);
    // Empty input still has one part, the empty book name, which From rejects, so a blank value
    // yields null rather than an exception.
    return parts.Length == 0 ? null : From(parts[0], numbers);
  }

  /// <summary>
  /// The target's display text, e.g. "John 3:16" or "Genesis 31:49-52".
  /// </summary>
  public string Display(string bookName) =>
      EndChapter == Chapter && EndVerse == Verse
          ? string.Create(CultureInfo.InvariantCulture, $"{bookName} {Chapter}:{Verse}")
          : EndChapter == Chapter
              ? string.Create(CultureInfo.InvariantCulture,
                  $"{bookName} {Chapter}:{Verse}-{EndVerse}")
              : string.Create(CultureInfo.InvariantCulture,
                  $"{bookName} {Chapter}:{Verse} - {EndChapter}:{EndVerse}");
}
