using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Synevan.Bible.DataObjects.Study;
using Synevan.Bible.Services.Reading;

namespace Synevan.Bible.Services.Study;

/// <summary>
/// Turns the downloaded study resources into the app’s own shapes.
/// Entries of an unexpected shape are skipped rather than thrown.
/// </summary>
public static partial class StudyParser
{
    /// <summary>The verse notes under "verses", keyed (chapter, verse), as sanitised HTML.</summary>
    public static Dictionary<(int Chapter, int Verse), string> ParseNotes(string json)
    {
        ArgumentNullException.ThrowIfNull(json);

        var result = new Dictionary<(int, int), string>();

        // Malformed JSON throws here. Only well-formed entries of the wrong shape are skipped.
        using var document = JsonDocument.Parse(json);
        if (!document.RootElement.TryGetProperty("verses", out var verses) || verses.ValueKind != JsonValueKind.Object)
        {
            return result;
        }

        foreach (JsonProperty chapterEntry in verses.EnumerateObject())
        {
            if (!int.TryParse(chapterEntry.Name, out int chapter) || chapterEntry.Value.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            foreach (JsonProperty verseEntry in chapterEntry.Value.EnumerateObject())
            {
                if (!int.TryParse(verseEntry.Name, out int verse) || verseEntry.Value.ValueKind != JsonValueKind.String)
                {
                    continue;
                }

                string? note = PassageHtml.Sanitise(verseEntry.Value.GetString());
                if (!string.IsNullOrEmpty(note))
                {
                    // A repeated (chapter, verse) key overwrites the earlier note instead of
                    // throwing.
                    result[(chapter, verse)] = note;
                }
            }
        }

        return result;
    }

    /// <summary>The cross-references, keyed (chapter, verse); each entry is a reference name followed by its numbers.</summary>
    public static Dictionary<(int Chapter, int Verse), List<VerseCrossReference>> ParseCrossReferences(string json)
    {
        ArgumentNullException.ThrowIfNull(json);

        var result = new Dictionary<(int, int), List<VerseCrossReference>>();

        using var document = JsonDocument.Parse(json);
        if (document.RootElement.ValueKind != JsonValueKind.Object)
        {
            return result;
        }

        foreach (JsonProperty chapterEntry in document.RootElement.EnumerateObject())
        {
            if (!int.TryParse(chapterEntry.Name, out int chapter) || chapterEntry.Value.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            foreach (JsonProperty verseEntry in chapterEntry.Value.EnumerateObject())
            {
                if (!int.TryParse(verseEntry.Name, out int verse) || verseEntry.Value.ValueKind != JsonValueKind.Array)
                {
                    continue;
                }

                var references = new List<VerseCrossReference>();
                foreach (JsonElement entry in verseEntry.Value.EnumerateArray())
                {
                    // An entry needs a name and at least two elements after it. Non-integer
                    // elements after the name are dropped below.
                    if (entry.ValueKind != JsonValueKind.Array || entry.GetArrayLength() < 3
                        || entry[0].ValueKind != JsonValueKind.String)
                    {
                        continue;
                    }

                    List<int> numbers = entry.EnumerateArray()
                        .Skip(1)
                        .Where(n => n.ValueKind == JsonValueKind.Number && n.TryGetInt32(out _))
                        .Select(n => n.GetInt32())
                        .ToList();

                    VerseCrossReference? reference = VerseCrossReference.From(entry[0].GetString(), numbers);
                    // VerseCrossReference.From may reject the name and numbers. Such an entry is
                    // left out, and a verse with none left gets no key.
                    if (reference is not null)
                    {
                        references.Add(reference);
                    }
                }

                if (references.Count > 0)
                {
                    result[(chapter, verse)] = references;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// The original text's verses under "contents" as plain text, keyed (chapter, verse) by position;
    /// the first entry of each chapter is not a verse.
    /// </summary>
    public static Dictionary<(int Chapter, int Verse), string> ParseOriginal(string json)
    {
        ArgumentNullException.ThrowIfNull(json);

        var result = new Dictionary<(int, int), string>();

        using var document = JsonDocument.Parse(json);
        if (!document.RootElement.TryGetProperty("contents", out var contents) || contents.ValueKind != JsonValueKind.Array)
        {
            return result;
        }

        int chapter = 0;
        foreach (JsonElement chapterBlocks in contents.EnumerateArray())
        {
            // The verse counter rises for every block, including skipped or malformed ones, so
            // keys stay tied to position. For example, contents[2][3] becomes (2, 3). Block 0 of
            // each chapter is never stored.
            int verse = 0;
            if (chapterBlocks.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement block in chapterBlocks.EnumerateArray())
                {
                    if (verse > 0 && block.ValueKind == JsonValueKind.Array && block.GetArrayLength() > 1
                        && block[1].ValueKind == JsonValueKind.String)
                    {
                        string? text = PlainText(block[1].GetString());
                        if (!string.IsNullOrEmpty(text))
                        {
                            result[(chapter, verse)] = text;
                        }
                    }

                    verse++;
                }
            }

            // Non-array entries still advance the chapter index, so later chapters keep their positions.
            chapter++;
        }

        return result;
    }

    /// <summary>HTML to plain text: verse numbers, titles and notes removed, entities decoded.</summary>
    public static string PlainText(string? html)
    {
        if (string.IsNullOrEmpty(html))
        {
            return string.Empty;
        }

        // Notes are cut before the regexes run, so their nested spans are never seen as ordinary
        // tags.
        string noVerseNumbers = VerseNumberPattern().Replace(RemoveNotes(html), string.Empty);
        // Tags become a space, not nothing, so words on either side of a tag do not run together.
        // The extra spaces are collapsed afterwards.
        string noTags = TagPattern().Replace(noVerseNumbers, " ");

        // Entities are decoded only after tags are gone, so a decoded "&lt;" cannot be taken for a
        // tag.
        return WhitespacePattern().Replace(WebUtility.HtmlDecode(noTags), " ").Trim();
    }

    /// <summary>Notes sit inside the verse as &lt;span class="fb-note"&gt;; they are not text.</summary>
    private static string RemoveNotes(string html)
    {
        // The note marker is matched ordinally and case-sensitively, with the class attribute
        // written exactly as here, so a note spelled any other way stays in the text.
        int start = html.IndexOf("<span class=\"fb-note\"", StringComparison.Ordinal);
        if (start < 0)
        {
            return html;
        }

        var result = new StringBuilder(html.Length);
        int copied = 0;
        while (start >= 0)
        {
            result.Append(html, copied, start - copied);

            // The scan starts on the note's own "<span", so the first step sets depth to 1. Nested
            // spans raise it, and the loop stops only at the matching "</span>".
            int depth = 0;
            int i = start;
            do
            {
                // Inner spans and closes are matched case-insensitively, unlike the note marker.
                int open = html.IndexOf("<span", i, StringComparison.OrdinalIgnoreCase);
                int close = html.IndexOf("</span>", i, StringComparison.OrdinalIgnoreCase);
                if (close < 0)
                {
                    // If a note is never closed, everything from the note onward is dropped, and
                    // only the text copied before it is returned.
                    return result.ToString();
                }

                if (open >= 0 && open < close)
                {
                    depth++;
                    // The 5 skips "<span" and the 7 below skips "</span>", so the next search
                    // starts after the tag just counted.
                    i = open + 5;
                }
                else
                {
                    depth--;
                    i = close + 7;
                }
            }
            while (depth > 0);

            // Text resumes right after the note's closing tag. Any later note is found from there.
            copied = i;
            start = html.IndexOf("<span class=\"fb-note\"", copied, StringComparison.Ordinal);
        }

        return result.Append(html, copied, html.Length - copied).ToString();
    }

    /// <summary>
    /// Each pattern has a 250 ms timeout. Overrunning it throws RegexMatchTimeoutException instead
    /// of being skipped.
    /// </summary>
    [GeneratedRegex("<(sup|h3|h4)[^>]*>.*?</\\1>", RegexOptions.IgnoreCase | RegexOptions.Singleline, 250)]
    private static partial Regex VerseNumberPattern();

    [GeneratedRegex("<[^>]*>", RegexOptions.None, 250)]
    private static partial Regex TagPattern();

    [GeneratedRegex(@"\s+", RegexOptions.None, 250)]
    private static partial Regex WhitespacePattern();
}
