namespace Synevan.Bible.DataObjects.Study;

/// <summary>
/// Scholarly details for a verse, parsed from commentary: rendered notes (HTML, translator
/// notes elided), cross-references inside the verse's text, and the original language text.
/// </summary>
/// <param name="Book">The commentary book code.</param>
/// <param name="Chapter">The one-based chapter.</param>
/// <param name="Verse">The one-based verse.</param>
/// <param name="NotesHtml">Rendered commentary notes, or null when there are none.</param>
/// <param name="CrossReferences">Resolved cross-references, in the verse's order.</param>
/// <param name="OriginalText">The Hebrew or Greek Old/New Testament text, or null.</param>
/// <param name="OriginalLanguage"><see cref="Hebrew"/> or <see cref="Greek"/> when
/// <paramref name="OriginalText"/> is present, otherwise null.</param>
public sealed record VerseStudyInfo(
  string Book,
  int Chapter,
  int Verse,
  string NotesHtml,
  IReadOnlyList<VerseCrossReference> CrossReferences,
  string OriginalText,
  string OriginalLanguage)
{
  /// <summary>
  /// The original-language language tag for Hebrew.
  /// </summary>
  public const string Hebrew = "hbo";

  /// <summary>
  /// The original-language language tag for Greek.
  /// </summary>
  public const string Greek = "grc";

  /// <summary>
  /// Whether there is anything to show beyond the verse itself.
  /// </summary>
  public bool HasContent =>
      !string.IsNullOrEmpty(NotesHtml) ||
      CrossReferences.Count > 0 ||
      !string.IsNullOrEmpty(OriginalText);

  /// <summary>
  /// How the original text's source is credited.
  /// </summary>
  public string OriginalAttribution =>
      OriginalLanguage == Greek
          ? "Greek: Statistical Restoration Greek New Testament, Alan Bunning / " +
            "Center for New Testament Restoration, CC BY 4.0"
          : "Hebrew: Solid Rock Hebrew Old Testament, Stephen L. Brown, public domain";

  /// <summary>
  /// A display name for the original language.
  /// </summary>
  public string OriginalLanguageName =>
      OriginalLanguage == Greek ? "Greek" : "Hebrew";
}
