namespace Synevan.Bible.DataObjects.Search;

/// <summary>
/// The answer to a search.
/// </summary>
/// <param name="Scope">What was searched.</param>
/// <param name="Hits">The verses found, in reading order, up to the number asked for.</param>
/// <param name="Total">How many verses matched, shown or not.</param>
/// <param name="Error">A message for the reader when the search could not be made.</param>
public sealed record SearchResult(SearchScope Scope, IReadOnlyList<SearchHit> Hits, int Total, string? Error)
{
    /// <summary>A result with no hits.</summary>
    public static SearchResult Empty(SearchScope scope, string? error = null) => new(scope, [], 0, error);
}

/// <summary>
/// A verse that holds the words searched for.
/// </summary>
/// <param name="Book">The book code, lowercased.</param>
/// <param name="Chapter">The chapter.</param>
/// <param name="Verse">The verse.</param>
/// <param name="Text">The verse as it is read.</param>
/// <param name="Marks">Where the words found lie in <paramref name="Text"/>: in order, not overlapping.</param>
public sealed record SearchHit(string Book, int Chapter, int Verse, string Text, IReadOnlyList<SearchMark> Marks);

/// <summary>
/// A run of a verse's text that matched.
/// </summary>
/// <param name="Start">The index of its first character.</param>
/// <param name="Length">How many characters it covers.</param>
public readonly record struct SearchMark(int Start, int Length);
