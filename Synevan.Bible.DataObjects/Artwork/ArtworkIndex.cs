namespace Synevan.Bible.DataObjects.Artwork;

/// <summary>
/// A picture index, read once and then kept.
///
/// <para>
/// Pictures are grouped up front by the place they sit at: a book, a chapter,
/// or a verse within one. A place carrying several pictures shows a
/// <b>random</b> one, and keeps it, so flipping back to a chapter does not
/// reshuffle the page under the reader. Those choices, and the answers
/// remembered per chapter, are made behind a lock, since the index may be
/// asked from more than one thread at once.
/// </para>
/// </summary>
public sealed class ArtworkIndex
{
    private readonly Dictionary<string, List<ArtworkImage>> _byPlace = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ArtworkImage> _picked = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ChapterArtwork> _chapters = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _chaptersWithArt = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ArtworkImage> _covers = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// A single lock guards both _picked and _chapters; every path that calls Pick or writes
    /// _chapters takes it first.
    /// </summary>
    private readonly System.Threading.Lock _gate = new();
    private readonly Random _random;

    /// <summary>Builds the index over a set of pictures.</summary>
    public ArtworkIndex(IReadOnlyList<ArtworkImage> images, Random? random = null, IReadOnlyList<ArtworkImage>? covers = null)
    {
        ArgumentNullException.ThrowIfNull(images);

        Images = images;
        _random = random ?? Random.Shared;

        // Duplicate books keep the first cover; a later one is dropped silently rather than
        // throwing.
        foreach (var cover in covers ?? [])
            _covers.TryAdd(cover.Place.Book, cover);

        foreach (var image in images)
        {
            // The key is book|chapter|verse with empty parts, so a book-wide picture lands at
            // "book||" and a chapter-wide one at "book|3|".
            var place = PlaceKey(image.Place.Book, image.Place.Chapter, image.Place.FirstVerse);
            if (!_byPlace.TryGetValue(place, out var list))
                _byPlace[place] = list = [];
            list.Add(image);

            // A book-wide picture marks chapter 1 as having art, since ForChapter shows it there
            // as the whole-book picture.
            _chaptersWithArt.Add(PlaceKey(image.Place.Book, image.Place.Chapter ?? 1, null));
        }
    }

    /// <summary>Every picture, in the order the file gives them.</summary>
    public IReadOnlyList<ArtworkImage> Images { get; }

    /// <summary>
    /// Pictures for one whole chapter, keyed by verse. The choice the class
    /// documents is made here.
    /// </summary>
    public ChapterArtwork ForChapter(string book, int chapter)
    {
        ArgumentNullException.ThrowIfNull(book);

        var chapterKey = PlaceKey(book, chapter, null);
        // Checked before taking the lock, which is possible because _chaptersWithArt is only
        // written in the constructor.
        if (!_chaptersWithArt.Contains(chapterKey))
            return ChapterArtwork.None;

        // Remembered, not recomputed: a chapter carrying several pictures
        // shows a random one, and has to keep it. Built under the lock, so
        // two threads asking at once share one answer rather than roll two.
        using var _ = _gate.EnterScope();
        if (_chapters.TryGetValue(chapterKey, out var remembered))
            return remembered;

        var verses = new Dictionary<int, ArtworkImage>();
        foreach (var (placeKey, list) in _byPlace)
        {
            // All pictures in one list share a place key, so the first one's place stands for the
            // whole list.
            var place = list[0].Place;
            if (place.FirstVerse is { } verse
                && place.Chapter == chapter
                && string.Equals(place.Book, book, StringComparison.OrdinalIgnoreCase))
            {
                // Each verse gets one picture, because places are keyed by first verse; several
                // ranges starting at the same verse compete in one random pick.
                verses[verse] = Pick(placeKey, list);
            }
        }

        // The whole-book picture only ever appears in chapter 1's answer.
        var whole = chapter is 1 ? PickAt(PlaceKey(book, null, null)) : null;

        // The answer is remembered even when it holds no verses, so later calls skip the scan.
        return _chapters[chapterKey] = new ChapterArtwork(whole, PickAt(chapterKey), verses);
    }

    /// <summary>
    /// The first picture in a chapter whose range overlaps the given verses,
    /// failing that the picture for the whole chapter.
    /// </summary>
    public ArtworkImage? ForVerses(string book, int chapter, int firstVerse, int lastVerse)
    {
        ArgumentNullException.ThrowIfNull(book);

        var pictures = ForChapter(book, chapter);
        // Ranges overlap when the picture starts at or before lastVerse and ends at or after
        // firstVerse; for verses 5-7, a picture over 3-5 matches and one over 8-9 does not.
        return pictures.Verses.OrderBy(v => v.Key)
                   .Select(v => v.Value)
                   .FirstOrDefault(p => p.Place.FirstVerse <= lastVerse
                                        && (p.Place.LastVerse ?? p.Place.FirstVerse) >= firstVerse)
               ?? pictures.Chapter;
    }

    /// <summary>
    /// The picture for a passage: the one its first verse sits under, walking
    /// back through the chapter to the previous one, where there is one, and
    /// failing that out to the picture for the whole chapter.
    /// </summary>
    public ArtworkImage? ForPassage(string book, int chapter, int? verse = null)
    {
        ArgumentNullException.ThrowIfNull(book);

        var pictures = ForChapter(book, chapter);
        var placed = pictures.Verses.OrderBy(v => v.Key).ToList();

        // Not "nearest <= verse" but "greatest key <= verse": most verses
        // carry no picture of their own.
        var picture = verse is { } v ? placed.LastOrDefault(p => p.Key <= v).Value : null;

        // With no verse given, or none at or before it, the chapter picture wins, then the
        // chapter's earliest placed picture.
        picture ??= pictures.Chapter ?? placed.FirstOrDefault().Value;

        if (picture is not null)
            return picture;

        // A chapter no picture is placed in falls back to one for the whole
        // book, under the same random pick and so the same lock.
        using var _ = _gate.EnterScope();
        return PickAt(PlaceKey(book, null, null));
    }

    /// <summary>The cover picture for a book, where the file gives one.</summary>
    public ArtworkImage? CoverFor(string book) => _covers.GetValueOrDefault(book ?? string.Empty);

    /// <summary>
    /// Every picture for a book, ordered by chapter and then by verse.
    /// </summary>
    public IReadOnlyList<ArtworkImage> ForBook(string book) =>
        [.. Images.Where(i => string.Equals(i.Place.Book, book, StringComparison.OrdinalIgnoreCase))
                  .OrderBy(i => i.Place.Chapter ?? 0)
                  .ThenBy(i => i.Place.FirstVerse ?? 0)];

    // Invariant, because it is a key and the machine's culture has no
    // business in one.
    private static string PlaceKey(string book, int? chapter, int? verse) =>
        FormattableString.Invariant($"{book}|{chapter}|{verse}");

    private ArtworkImage? PickAt(string key) =>
        _byPlace.TryGetValue(key, out var list) ? Pick(key, list) : null;

    // Remembered, not recomputed; callers hold the lock, so a second thread
    // does not roll the dice again.
    private ArtworkImage Pick(string key, List<ArtworkImage> list)
    {
        // The first pick for a key is fixed for the life of the index, whatever thread asked.
        return _picked.TryGetValue(key, out var chosen)
            ? chosen
            : _picked[key] = list.Count is 1 ? list[0] : list[_random.Next(list.Count)];
    }

    /// <summary>An index holding no pictures.</summary>
    public static ArtworkIndex Empty { get; } = new(Array.Empty<ArtworkImage>());
}
