namespace Synevan.Bible.DataObjects.Artwork;

// Splits a chapter's rendered HTML at its illustration points (the book, the chapter
// title, then each verse that has artwork) into parts: stretches of text and images.
// Cut points are offsets just past a top-level close tag so every emitted text
// stretch is balanced HTML.
public static class ChapterParts
{
  // Elements without a closing tag, so they never need a matching close to be
  // counted as a top-level stretch.
  private static readonly HashSet<string> VoidElements = new(StringComparer.OrdinalIgnoreCase)
  {
    "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta",
    "source", "track", "wbr",
  };

  /// <summary>
  /// Returns parts in document order; concatenating the text parts always reproduces html exactly,
  /// since every cut falls between consecutive slices.
  /// </summary>
  public static IReadOnlyList<ChapterPart> Split(string html, int chapter, ChapterArtwork art)
  {
    ArgumentNullException.ThrowIfNull(html);
    ArgumentNullException.ThrowIfNull(art);

    // With no artwork the whole chapter is one text part, so no tag scanning is done.
    if (art.IsEmpty)
    {
      return new[] { new ChapterPart(html, null, ArtworkSlot.Verse) };
    }

    // Cuts: offset in html where an illustration part starts (just past the first
    // top-level end after its marker).
    var cuts = new List<(int Offset, ArtworkImage Image, ArtworkSlot Slot)>();
    var ends = TopLevelEnds(html); // sorted offsets of top-level close-tag end positions

    // The book illustration heads the chapter.
    if (art.Book is not null)
    {
      // Offset 0 puts the book image before any text, even when no close tag exists.
      cuts.Add((0, art.Book, ArtworkSlot.Book));
    }

    if (art.Chapter is not null)
    {
      int titleStart = html.IndexOf("data-c=", StringComparison.Ordinal);
      // With no title marker the chapter image falls back to the start; with a marker but no later
      // top-level end, EndAfter gives -1 and Math.Max clamps it to 0.
      int at = titleStart < 0 ? 0 : EndAfter(ends, titleStart);
      cuts.Add((Math.Max(0, at), art.Chapter, ArtworkSlot.Chapter));
    }

    // Two verses whose markers sit inside the same top-level element map to one offset; only the
    // lowest verse number keeps its image there.
    var emitted = new HashSet<int>();
    foreach (var (verse, img) in art.Verses.OrderBy(v => v.Key))
    {
      // Matches e.g. data-v="3:16" exactly, so verse 1 does not match inside verse 10's marker.
      int marker = html.IndexOf($"data-v=\"{chapter}:{verse}\"", StringComparison.Ordinal);
      if (marker < 0)
      {
        continue;
      }

      int at = EndAfter(ends, marker);
      if (at < 0 || !emitted.Add(at))
      {
        continue; // nowhere safe to cut, or already an illustration at this point
      }
      cuts.Add((at, img, ArtworkSlot.Verse));
    }

    // Build the parts in offset order.
    var parts = new List<ChapterPart>();
    int cursor = 0;
    // At equal offsets the Book, Chapter, Verse enum order decides, so at offset 0 the book image
    // precedes the chapter image.
    foreach (var c in cuts.OrderBy(c => c.Offset).ThenBy(c => c.Slot))
    {
      // Equal offsets emit images back to back with no empty text part between them.
      if (c.Offset > cursor)
      {
        parts.Add(new ChapterPart(html[cursor..c.Offset], null, ArtworkSlot.Verse));
        cursor = c.Offset;
      }
      parts.Add(new ChapterPart(null, c.Image, c.Slot));
    }

    if (cursor < html.Length)
    {
      parts.Add(new ChapterPart(html[cursor..], null, ArtworkSlot.Verse));
    }
    return parts;
  }

  // First recorded end offset strictly greater than offset, or -1.
  private static int EndAfter(List<int> ends, int offset)
  {
    // Linear scan relies on ends being in ascending order, which holds because TopLevelEnds walks
    // the string forwards.
    foreach (var end in ends)
    {
      if (end > offset)
      {
        return end;
      }
    }
    return -1;
  }

  // End offsets (exclusive, just past '>') of every close tag that leaves the document
  // balanced at depth 0, and of every void or self-closing element at depth 0.
  private static List<int> TopLevelEnds(string html)
  {
    var ends = new List<int>();
    int depth = 0;
    int i = 0;
    while (i < html.Length)
    {
      int lt = html.IndexOf('<', i);
      if (lt < 0)
      {
        break;
      }

      if (html.AsSpan(lt).StartsWith("<!--"))
      {
        // Comments are skipped whole so tags written inside them do not change depth; an
        // unterminated comment ends the scan.
        int close = html.IndexOf("-->", lt + 4, StringComparison.Ordinal);
        i = close < 0 ? html.Length : close + 3;
        continue;
      }

      int gt = TagEnd(html, lt);
      if (gt < 0)
      {
        // A '<' with no closing '>' stops the scan; no ends are recorded past it.
        break;
      }

      bool closing = lt + 1 < html.Length && html[lt + 1] == '/';
      int nameStart = closing ? lt + 2 : lt + 1;
      int nameEnd = nameStart;
      while (nameEnd < gt && (char.IsLetterOrDigit(html[nameEnd]) || html[nameEnd] == '-'))
      {
        nameEnd++;
      }
      string name = html[nameStart..nameEnd];

      if (closing)
      {
        // Clamped at zero so a stray close tag cannot drive depth negative and hide later
        // top-level ends.
        depth = Math.Max(0, depth - 1);
        if (depth == 0)
        {
          ends.Add(gt + 1);
        }
      }
      else if (name.Length > 0 && (VoidElements.Contains(name)
               || (html[gt - 1] == '/')))
      {
        if (depth == 0)
        {
          ends.Add(gt + 1);
        }
      }
      else if (name.Length > 0)
      {
        depth++;
      }

      i = gt + 1;
    }
    return ends;
  }

  // Index of the '>' ending the tag that opens at `open`, honouring quoted attribute
  // values so '>' inside a quoted attribute does not end the tag early.
  private static int TagEnd(string html, int open)
  {
    // Tracks the opening quote so a quote of the other kind inside a value does not end it.
    char? quote = null;
    for (int i = open + 1; i < html.Length; i++)
    {
      char c = html[i];
      if (quote is not null)
      {
        if (c == quote)
        {
          quote = null;
        }
      }
      else if (c is '"' or '\'')
      {
        quote = c;
      }
      else if (c == '>')
      {
        return i;
      }
    }
    return -1;
  }
}
