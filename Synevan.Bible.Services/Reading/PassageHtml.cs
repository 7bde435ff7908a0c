using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Synevan.Bible.Services.Reading;

/// <summary>
/// The one place converter markup is made safe to render.
/// </summary>
public static partial class PassageHtml
{
    /// <summary>
    /// Elements the converter emits that carry content.  The container tags
    /// (div, span) are retained
    /// because their class lists carry the presentation.
    /// </summary>
    private static readonly HashSet<string> AllowedTags = new(StringComparer.OrdinalIgnoreCase)
    {
        "h3", "h4", "p", "div", "span", "sup", "sub", "br", "i", "b", "em", "strong", "small", "ul", "li"
    };

    /// <summary>
    /// Removed with their content — their text is not passage text.
    /// </summary>
    private static readonly HashSet<string> DroppedWithContent = new(StringComparer.OrdinalIgnoreCase)
    {
        "script", "style", "iframe", "object", "embed"
    };

    public static string Sanitise(string? html)
    {
        if (string.IsNullOrEmpty(html))
        {
            return string.Empty;
        }

        var output = new StringBuilder(html.Length);
        var i = 0;
        string? skipping = null;

        while (i < html.Length)
        {
            var open = html.IndexOf('<', i);
            if (open < 0)
            {
                if (skipping is null)
                {
                    output.Append(html, i, html.Length - i);
                }
                break;
            }

            if (skipping is null)
            {
                output.Append(html, i, open - i);
            }

            // Comments are dropped whole; an unterminated comment drops the rest of the input.
            if (string.CompareOrdinal(html, open, "<!--", 0, 4) == 0)
            {
                var end = html.IndexOf("-->", open + 4, StringComparison.Ordinal);
                i = end < 0 ? html.Length : end + 3;
                continue;
            }

            // FindTagEnd skips quoted values, so a ">" inside an attribute does not end the tag.
            var close = FindTagEnd(html, open);
            if (close < 0)
            {
                // A bare "<" that never closes is prose, not markup.
                if (skipping is null)
                {
                    output.Append("&lt;");
                }
                i = open + 1;
                continue;
            }

            var inner = html.Substring(open + 1, close - open - 1);
            i = close + 1;

            var isClosing = inner.StartsWith('/');
            // A name is only the leading ASCII letters and digits; "<p:x>" has the name "p".
            var name = NameOf(isClosing ? inner[1..] : inner);

            // While skipping, only the matching closing tag ends the skip; nesting is not counted,
            // so the first closing tag of that name ends it.
            if (skipping is not null)
            {
                // We are inside an element we drop; everything until its
                // closing tag goes with it, however it was escaped inside.
                if (isClosing && string.Equals(name, skipping, StringComparison.OrdinalIgnoreCase))
                {
                    skipping = null;
                }
                continue;
            }

            // A self-closed dropped element, such as "<script/>", has no content to skip.
            if (!isClosing && DroppedWithContent.Contains(name) && !inner.EndsWith('/'))
            {
                skipping = name;
                continue;
            }

            // Unknown tags lose only their markup; their text between tags is still appended.
            if (!AllowedTags.Contains(name))
            {
                continue;
            }

            if (isClosing)
            {
                // Closing tags are written without attributes, lower-cased, from the parsed name
                // only.
                output.Append("</").Append(name.ToLowerInvariant()).Append('>');
                continue;
            }

            output.Append('<').Append(name.ToLowerInvariant());
            // The attribute text starts after the name, so the name is not read as an attribute.
            AppendAttributes(output, inner[name.Length..]);
            output.Append('>');
        }

        return output.ToString();
    }

    /// <summary>
    /// Make <paramref name="html"/> open with the chapter's own heading,
    /// inserted when the passage carries none. The heading element has
    /// exactly the shape a converted one has —
    /// "&lt;h3 data-c="N"&gt;Book N&lt;/h3&gt;" — so no consumer needs a
    /// second shape to look for.
    /// </summary>
    public static string WithChapterHeading(string html, string bookName, int chapter)
    {
        ArgumentNullException.ThrowIfNull(html);
        ArgumentNullException.ThrowIfNull(bookName);

        // The book name is encoded because it comes from the file and goes into markup.
        var heading = $"{WebUtility.HtmlEncode(bookName)} {chapter}";
        var existing = ChapterHeadingPattern();
        if (!existing.IsMatch(html))
        {
            // For example "Genesis" and 1 give "<h3 data-c="1">Genesis 1</h3>" before the passage.
            return $"<h3 data-c=\"{chapter}\">{heading}</h3>{html}";
        }

        // An existing heading keeps its own number attribute; its text is
        // replaced.
        return existing.Replace(html, m => $"<h3 data-c=\"{m.Groups[1].Value}\">{heading}</h3>", 1);
    }

    /// <summary>An attribute: name, optional quoted value (single quotes included).</summary>
    [GeneratedRegex("""([a-zA-Z_:][-a-zA-Z0-9_:.]*)(?:\s*=\s*(?:"([^"]*)"|'([^']*)'|([^\s"'>]+)))?""", RegexOptions.None, 250)]
    private static partial Regex AttributePattern();

    /// <summary>An H3 chapter heading whatever a converted file puts inside it.</summary>
    [GeneratedRegex("""<h3 data-c="([0-9]+)">[^<]*</h3>""", RegexOptions.None, 250)]
    private static partial Regex ChapterHeadingPattern();

    /// <summary>Only the presentation classes are kept;
    /// any others are refused.</summary>
    [GeneratedRegex("^(fb|fbn)-[a-z0-9-]+$", RegexOptions.None, 250)]
    private static partial Regex ClassPattern();
    /// <summary>
    /// "book,chapter,verse" references in data-ref
    /// — the converter's output, kept so the host can still read them.
    /// </summary>
    [GeneratedRegex("^[0-9a-z]{3},[0-9]{1,3}(,[0-9]{1,3}){0,3}$", RegexOptions.None, 250)]
    private static partial Regex ReferencePattern();

    /// <summary>
    /// From 1 to 32 letters, digits, ':', '.', '_' or '-'.
    /// </summary>
    [GeneratedRegex("^[0-9A-Za-z:._-]{1,32}$", RegexOptions.None, 250)]
    private static partial Regex DataPattern();

    /// <summary>Searches for the closing bracket, ignoring any inside quoted attribute values.</summary>
    private static int FindTagEnd(string html, int open)
    {
        var quote = '\0';
        for (var i = open + 1; i < html.Length; i++)
        {
            var ch = html[i];
            if (quote != '\0')
            {
                if (ch == quote)
                {
                    quote = '\0';
                }
                continue;
            }

            // A quote opens only outside another, so an apostrophe inside a double-quoted value is
            // literal.
            if (ch is '"' or '\'')
            {
                quote = ch;
            }
            else if (ch == '>')
            {
                return i;
            }
            else if (ch == '<')
            {
                // A new tag began before this one closed; it is not ours.
                return -1;
            }
        }
        return -1;
    }

    private static string NameOf(string tag)
    {
        var end = 0;
        while (end < tag.Length && char.IsAsciiLetterOrDigit(tag[end]))
        {
            end++;
        }
        return tag[..end];
    }

    private static void AppendAttributes(StringBuilder output, string attributes)
    {
        foreach (Match match in AttributePattern().Matches(attributes))
        {
            var name = match.Groups[1].Value.ToLowerInvariant();
            // The value is decoded before it is checked, so encoded characters cannot pass a
            // pattern that the decoded text would fail.
            var value = WebUtility.HtmlDecode(match.Groups[2].Success ? match.Groups[2].Value
                : match.Groups[3].Success ? match.Groups[3].Value : match.Groups[4].Value);

            if (name == "class")
            {
                // A class attribute whose classes all fail the pattern is dropped entirely rather
                // than written empty.
                var kept = value.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                    .Where(c => ClassPattern().IsMatch(c)).ToArray();
                if (kept.Length > 0)
                {
                    output.Append(" class=\"").Append(string.Join(' ', kept)).Append('"');
                }
            }
            else if ((name is "data-v" or "data-c") && DataPattern().IsMatch(value))
            {
                // Values passing the pattern contain no quote or angle bracket, so writing them
                // unencoded inside quotes stays well formed.
                output.Append(' ').Append(name).Append("=\"").Append(value).Append('"');
            }
            else if (name == "data-ref" && ReferencePattern().IsMatch(value))
            {
                output.Append(" data-ref=\"").Append(value).Append('"');
            }
        }
    }
}
