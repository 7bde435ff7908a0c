using System.Globalization;
using System.Text;

namespace Synevan.Bible.DataObjects.Search;

/// <summary>
/// The text rules of a search. Verses and the words searched for are compared in a normalised
/// form: lowercased, stripped of marks and vowels (accents, Hebrew and Arabic points, vowel signs)
/// and of apostrophes, with every other run of punctuation or space made one space. A term is
/// found anywhere in a verse, and a verse matches when it holds every term.
/// </summary>
public static class SearchText
{
    /// <summary>
    /// The terms of a query, normalised: each word on its own, except that a "quoted phrase" stays
    /// together as one term. Terms that normalise to nothing, and repeats, are left out.
    /// </summary>
    public static IReadOnlyList<string> Terms(string? query)
    {
        List<string> terms = [];
        if (string.IsNullOrWhiteSpace(query)) return terms;

        var term = new StringBuilder();
        var quoted = false;
        void take()
        {
            var normalised = Normalise(term.ToString());
            if (normalised.Length > 0 && !terms.Contains(normalised)) terms.Add(normalised);
            term.Clear();
        }

        foreach (var c in query)
        {
            // Straight and curly quotes both open and close a phrase, as phone keyboards type the
            // curly ones; an unclosed quote runs to the end.
            if (c is '"' or '“' or '”')
            {
                take();
                quoted = !quoted;
            }
            else if (char.IsWhiteSpace(c) && !quoted)
            {
                take();
            }
            else
            {
                term.Append(c);
            }
        }
        take();
        return terms;
    }

    /// <summary>The normalised form of <paramref name="text"/>, as verses are indexed and terms compared.</summary>
    public static string Normalise(string text) => Fold(text, null);

    /// <summary>Whether a normalised verse holds every one of the terms.</summary>
    public static bool Matches(string normalised, IReadOnlyList<string> terms)
    {
        ArgumentNullException.ThrowIfNull(normalised);
        ArgumentNullException.ThrowIfNull(terms);
        return terms.Count > 0 && terms.All(t => normalised.Contains(t, StringComparison.Ordinal));
    }

    /// <summary>
    /// Where the terms lie in <paramref name="text"/>, the verse as it is read: in order, with
    /// overlapping finds joined into one mark.
    /// </summary>
    public static IReadOnlyList<SearchMark> Marks(string text, IReadOnlyList<string> terms)
    {
        ArgumentNullException.ThrowIfNull(terms);
        List<(int Start, int End)> map = [];
        var normalised = Fold(text, map);

        List<(int Start, int End)> found = [];
        foreach (var term in terms.Where(t => t.Length > 0))
        {
            for (var at = normalised.IndexOf(term, StringComparison.Ordinal); at >= 0;
                 at = normalised.IndexOf(term, at + term.Length, StringComparison.Ordinal))
            {
                found.Add((map[at].Start, map[at + term.Length - 1].End));
            }
        }

        List<SearchMark> marks = [];
        var start = -1;
        var end = -1;
        foreach (var (from, to) in found.OrderBy(f => f.Start))
        {
            if (from <= end)
            {
                end = Math.Max(end, to);
                continue;
            }
            if (start >= 0) marks.Add(new SearchMark(start, end - start));
            (start, end) = (from, to);
        }
        if (start >= 0) marks.Add(new SearchMark(start, end - start));
        return marks;
    }

    /// <summary>
    /// Normalises <paramref name="text"/>. When <paramref name="map"/> is given, it gets, for each
    /// character of the result, the span of <paramref name="text"/> it came from; a dropped mark
    /// joins the span of the character before it.
    /// </summary>
    private static string Fold(string text, List<(int Start, int End)>? map)
    {
        ArgumentNullException.ThrowIfNull(text);
        var result = new StringBuilder(text.Length);
        // Starts as if after a space, so the result never begins with one.
        var afterSpace = true;
        for (var i = 0; i < text.Length;)
        {
            // A lone surrogate decodes as the replacement character and still moves on by one.
            Rune.DecodeFromUtf16(text.AsSpan(i), out var rune, out var length);
            if (rune.IsAscii)
                Take(rune, i, i + length);
            else
                foreach (var part in rune.ToString().Normalize(NormalizationForm.FormD).EnumerateRunes())
                    Take(part, i, i + length);
            i += length;
        }

        void Take(Rune part, int from, int to)
        {
            if (Rune.GetUnicodeCategory(part) is UnicodeCategory.NonSpacingMark or UnicodeCategory.SpacingCombiningMark
                    or UnicodeCategory.EnclosingMark or UnicodeCategory.Format
                || part.Value is '\'' or '\u2019' or '\u02BC')
            {
                if (map is { Count: > 0 } && !afterSpace) map[^1] = (map[^1].Start, to);
            }
            else if (Rune.IsLetterOrDigit(part))
            {
                var lower = Rune.ToLowerInvariant(part);
                if (lower.IsBmp) result.Append((char)lower.Value);
                else result.Append(lower.ToString());
                for (var n = 0; n < lower.Utf16SequenceLength; n++) map?.Add((from, to));
                afterSpace = false;
            }
            else if (!afterSpace)
            {
                result.Append(' ');
                map?.Add((from, to));
                afterSpace = true;
            }
        }

        // A trailing space is dropped, with its place in the map.
        if (result.Length > 0 && afterSpace)
        {
            result.Length--;
            map?.RemoveAt(map.Count - 1);
        }
        return result.ToString();
    }
}
