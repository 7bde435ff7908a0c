using System.Globalization;
using System.Text;

namespace Synevan.Bible.DataObjects.Reading;

/// <summary>
/// Builds and parses human-readable verse references and the in-app link codes (<c>RUB.46.13.1-8</c>).
/// The display string and the code share one rule for grouping verses into contiguous spans.
/// </summary>
public static class VerseReference
{
    /// <summary>Largest number of verses one parsed reference may cover.</summary>
    public const int MaxVerses = 200;

    /// <summary>Human form: <c>Rev 13:1-5</c>; non-contiguous spans joined with <c>, </c>, e.g. <c>Rev 13:1-5, 9</c>.</summary>
    public static string Format(string book, int chapter, IEnumerable<int> verses)
    {
        ArgumentNullException.ThrowIfNull(book);
        ArgumentNullException.ThrowIfNull(verses);
        List<string> runs = Runs(verses);
        StringBuilder builder = new StringBuilder(book).Append(' ').Append(chapter.ToString(CultureInfo.InvariantCulture));
        // With no verses the result is just the book and chapter, e.g. "Rev 13".
        return runs.Count == 0 ? builder.ToString() : builder.Append(':').Append(string.Join(", ", runs)).ToString();
    }

    /// <summary>Link form: <c>RUB.46.13.1-8</c> (read back by <see cref="Parse"/>; a bare
    /// <c>RUB.46.13</c> means the whole chapter).</summary>
    public static string ToLinkCode(string bookCode, int chapter, IEnumerable<int> verses)
    {
        ArgumentNullException.ThrowIfNull(bookCode);
        ArgumentNullException.ThrowIfNull(verses);
        List<string> runs = Runs(verses);
        string link = string.Create(CultureInfo.InvariantCulture, $"{bookCode.ToUpperInvariant()}.{chapter}");
        return runs.Count == 0 ? link : link + "." + string.Join(',', runs);
    }

    /// <summary>The full copyable link: <c>{base}/bible?ref=RUB.46.13.1-8[&amp;v=wol]</c>. A null/blank
    /// <paramref name="version"/> produces the version-less link.</summary>
    public static string ToLink(string baseUrl, string bookCode, int chapter, IEnumerable<int> verses, string version)
    {
        ArgumentNullException.ThrowIfNull(baseUrl);
        string link = baseUrl.TrimEnd('/') + "/bible?ref=" + ToLinkCode(bookCode, chapter, verses);
        return string.IsNullOrWhiteSpace(version) ? link : link + "&v=" + Uri.EscapeDataString(version.Trim());
    }

    /// <summary>Parses a link code <c>book.chapter[.verses]</c> (<c>:</c> is accepted in place of <c>.</c>),
    /// where the verses are a comma-separated list of single verses and ranges; without a verse part the
    /// reference means the whole chapter. Book codes are lowercased; at most <see cref="MaxVerses"/> verses
    /// are allowed. Returns null for anything unusable.</summary>
    public static ParsedReference? Parse(string value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        // Turning ':' into '.' first lets "RUB.46:13" and "RUB.46.13" split the same way.
        string[] parts = value.Trim().Replace(':', '.').Split('.');
        if (parts.Length is < 2 or > 3 || !IsBookCode(parts[0]) || !TryNumber(parts[1], out int chapter)) return null;
        SortedSet<int> verses = [];
        if (parts.Length == 3)
        {
            foreach (string piece in parts[2].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] ends = piece.Split('-');
                if (ends.Length > 2 || !TryNumber(ends[0], out int from)) return null;
                int to = from;
                // A range may span at most MaxVerses verses (e.g. 1-200 is allowed, 1-201 is not),
                // so a huge range is refused before the loop below adds every verse. The counter is a
                // long so that a range ending at int.MaxValue still ends.
                if (ends.Length == 2 && (!TryNumber(ends[1], out to) || to < from || to - from >= MaxVerses)) return null;
                for (long verse = from; verse <= to; verse++) verses.Add((int)verse);
                // Checked after each piece because overlapping pieces are merged by the set, so
                // only the running count shows the real total.
                if (verses.Count > MaxVerses) return null;
            }
            // A verse part made only of commas (e.g. "RUB.46.13.,,") parses to nothing and is
            // refused rather than read as the whole chapter.
            if (verses.Count == 0) return null;
        }
        return new ParsedReference(parts[0].ToLowerInvariant(), chapter, verses.ToList());
    }

    private static List<string> Runs(IEnumerable<int> verses)
    {
        // Duplicates are removed and the order is sorted so that {5, 1, 2, 3, 3} gives the runs
        // "1-3" and "5".
        List<int> sorted = verses.Distinct().Order().ToList();
        List<string> runs = [];
        for (int i = 0; i < sorted.Count; i++)
        {
            int start = sorted[i], end = start;
            while (i + 1 < sorted.Count && sorted[i + 1] == end + 1) end = sorted[++i];
            runs.Add(end <= start ? start.ToString(CultureInfo.InvariantCulture) : string.Create(CultureInfo.InvariantCulture, $"{start}-{end}"));
        }
        return runs;
    }

    /// <summary>Book codes: 2–4 ASCII letters or digits, at least one of them a letter (EZK, ISA, LEV, RUB, JHN, TIT, OT5…).</summary>
    private static bool IsBookCode(string code) => code.Length is >= 2 and <= 4
        && code.All(char.IsAsciiLetterOrDigit) && code.Any(char.IsAsciiLetter);

    /// <summary>
    /// NumberStyles.None rejects signs, spaces and separators, so "+3", " 3" and "1,000" all fail;
    /// zero is refused too.
    /// </summary>
    private static bool TryNumber(string text, out int number) =>
        int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number) && number >= 1;
}
