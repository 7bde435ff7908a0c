/*
 * Checks how ArtworkList and StoryList read their JSON. Relative addresses are resolved against
 * the file's URL and text is trimmed. Invalid or duplicate entries are dropped, and malformed or
 * incomplete files give null.
 */
using Synevan.Bible.DataObjects.Artwork;
using Synevan.Bible.DataObjects.Stories;

namespace Synevan.Bible.Tests.DataObjects;

public class ArtworkAndStoriesTests
{
    private static readonly Uri FileUrl = new("http://127.0.0.1:5080/art/artwork.json");

    [Fact]
    public void ArtworkListReadsPlacesResolvesAddressesAndDropsBadEntries()
    {
        const string json = """
            {"schemaVersion": 1,
             "images": [
               {"id": "a", "title": " Creation ", "book": "GEN", "chapter": 1, "verse": 2, "verseEnd": 4,
                "width": 4, "height": 3, "colour": "#abc", "src": "img/a.jpg", "thumb": "img/a-t.jpg"},
               {"id": "b", "title": "Whole chapter", "book": "GEN", "chapter": 1, "width": 1, "height": 1,
                "colour": "red", "src": "https://127.0.0.1/b.jpg"},
               {"id": "a", "title": "Same id again", "book": "GEN", "width": 1, "height": 1, "src": "x.jpg"},
               {"id": "c", "title": "Verse without chapter", "book": "GEN", "verse": 1, "width": 1, "height": 1, "src": "c.jpg"},
               {"id": "d", "title": "Not http", "book": "GEN", "width": 1, "height": 1, "src": "ftp://127.0.0.1/d.jpg"}],
             "covers": [{"id": "cover", "title": "Genesis", "book": "GEN", "width": 2, "height": 3, "src": "gen.jpg"},
                        {"id": "cover2", "title": "Chapter cover", "book": "EXO", "chapter": 1, "width": 2, "height": 3, "src": "exo.jpg"}]}
            """;

        var index = ArtworkList.Read(json, FileUrl)!;

        // Only a and b survive. The second a repeats an id, c gives a verse without a chapter, and
        // d's address is not http.
        Assert.Equal(["a", "b"], index.Images.Select(i => i.Id));
        // The lower-case gen finds entries written as GEN, and Verses is indexed by the starting
        // verse 2 of the span 2 to 4.
        var verse = index.ForChapter("gen", 1).Verses[2];
        Assert.Equal(new ArtworkPlace("gen", 1, 2, 4, "Creation"), verse.Place);
        // img/a.jpg resolves against .../art/artwork.json to .../art/img/a.jpg, because a relative
        // address replaces the last path segment. The title's spaces are trimmed.
        Assert.Equal(("#abc", "http://127.0.0.1:5080/art/img/a.jpg", "http://127.0.0.1:5080/art/img/a-t.jpg"),
            (verse.Colour, verse.Src, verse.Thumb));
        var chapter = index.ForChapter("GEN", 1).Chapter!;
        // Image b has no verse, so it becomes the chapter image. Its colour red gives way to
        // DefaultColour while #abc was kept, and with no thumb, Thumb is its Src.
        Assert.Equal((ArtworkList.DefaultColour, chapter.Src), (chapter.Colour, chapter.Thumb));
        Assert.Equal("http://127.0.0.1:5080/art/gen.jpg", index.CoverFor("gen")!.Src);
        // The EXO cover names a chapter, and CoverFor gives null for EXO, while GEN's cover, which
        // has none, is found.
        Assert.Null(index.CoverFor("exo"));
        Assert.True(index.ForChapter("gen", 2).IsEmpty);
    }

    /// <summary>
    /// Whitespace, truncated JSON, a file with no image list and one with no schema version all
    /// read as null.
    /// </summary>
    [Theory]
    [InlineData(" ")]
    [InlineData("{\"schemaVersion\": 1, \"images\": [")]
    [InlineData("{\"schemaVersion\": 1}")]
    [InlineData("{\"images\": []}")]
    public void ArtworkListRefusesAnUnreadableFile(string json) => Assert.Null(ArtworkList.Read(json, FileUrl));

    [Fact]
    public void StoryListReadsStoriesAndDropsThoseWithoutTitleOrLink()
    {
        const string json = """
            {"stories": [
              {"title": " In the beginning ", "summary": "How it started.", "href": "bible?ref=GEN.1", "imageUrl": "img/s1.jpg"},
              {"title": "No picture", "href": "stories/2"},
              {"title": "No link", "summary": "dropped"},
              {"href": "stories/4"}]}
            """;

        var fetched = StoryList.Read(json, FileUrl)!;
        var stored = StoryList.Read(json, null)!;

        // Titles are trimmed, a missing summary becomes the empty string and a missing image stays
        // null. Entries without a title or an href are dropped.
        Assert.Equal(
            [new Story("In the beginning", "How it started.", "bible?ref=GEN.1", "http://127.0.0.1:5080/art/img/s1.jpg"),
             new Story("No picture", "", "stories/2", null)],
            fetched);
        // Read back from the store, where its address is not known, a relative picture stays as written.
        Assert.Equal("img/s1.jpg", stored[0].ImageUrl);
    }

    /// <summary>
    /// Null input, truncated JSON and a file without a stories key all give null.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("{\"stories\": [")]
    [InlineData("{\"items\": []}")]
    public void StoryListRefusesAnUnreadableFile(string? json) => Assert.Null(StoryList.Read(json, FileUrl));
}
