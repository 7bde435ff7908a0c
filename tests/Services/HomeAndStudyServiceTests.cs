/*
 * Integration tests for the story, artwork and verse-study services over ServiceFixture. They
 * check that each service keeps what it fetched, so a later scope can serve it after the file is
 * withheld. They also cover what a service returns when a file is absent and how study data is
 * downloaded and deleted.
 */
using Synevan.Bible.DataObjects.Artwork;
using Synevan.Bible.DataObjects.Study;
using Synevan.Bible.Interfaces.Services;
using Synevan.Bible.Tests.Support;

namespace Synevan.Bible.Tests.Services;

public class HomeAndStudyServiceTests
{
    [Fact]
    public async Task KeptStoriesServeTheNextVisitWithTheirPicturesWhereTheFileSaysTheyAre()
    {
        await using var app = new ServiceFixture();
        // Stripping the base URL from stories.json leaves picture paths relative. The kept story
        // is still expected to give the full address under the base URL.
        app.Swapped["stories.json"] = ServiceFixture.Read("stories.json").Replace(ServiceFixture.BaseUrl, "");
        await app.Get<IStoryService>().GetAsync();
        app.NewScope();
        app.Swapped["stories.json"] = null;

        var stories = await app.Get<IStoryService>().GetAsync();

        Assert.Equal(ServiceFixture.BaseUrl + "img/gen-1.svg", stories[0].ImageUrl);
        // Only the first visit requested stories.json.
        Assert.Single(app.Requests, r => r == "GET stories.json");
    }

    [Fact]
    public async Task ArtworkIsEmptyWhenItsFileIsMissing()
    {
        await using var app = new ServiceFixture();
        app.Swapped["artwork.json"] = null;

        // A missing file gives the shared Empty instance itself, not a new empty index.
        Assert.Same(ArtworkIndex.Empty, await app.Get<IArtworkService>().GetAsync());
    }

    [Fact]
    public async Task KeptArtworkServesTheNextVisitWithoutARequest()
    {
        await using var app = new ServiceFixture();
        await app.Get<IArtworkService>().GetAsync();
        app.NewScope();
        app.Swapped["artwork.json"] = null;

        var artwork = await app.Get<IArtworkService>().GetAsync();

        Assert.Equal(6, artwork.Images.Count);
        Assert.Single(app.Requests, r => r == "GET artwork.json");
    }

    [Fact]
    public async Task StudyInfoForAVerseHasItsNotesCrossReferencesAndOriginalText()
    {
        await using var app = new ServiceFixture();

        // An upper-case book code is accepted. Each cross reference is given as a book followed by
        // two chapter and verse pairs.
        var info = await app.Get<IVerseStudyService>().GetAsync("JHN", 3, 16);

        Assert.Contains("best-known verse", info.NotesHtml);
        Assert.Equal([new VerseCrossReference("rom", 5, 8, 5, 8), new VerseCrossReference("1jn", 4, 9, 4, 10)], info.CrossReferences);
        Assert.StartsWith("Οὕτως γὰρ ἠγάπησεν", info.OriginalText);
        Assert.Equal(VerseStudyInfo.Greek, info.OriginalLanguage);
    }

    [Fact]
    public async Task ABookWithNoOriginalTextFileStillHasItsNotesAndTheyAreKeptOnTheDevice()
    {
        await using var app = new ServiceFixture();
        var notes = await app.Get<IVerseStudyService>().GetAsync("isa", 40, 31);
        app.NewScope();
        var requests = app.Requests.Count;

        var again = await app.Get<IVerseStudyService>().GetAsync("isa", 40, 31);

        // Isaiah's original text is absent, but its language is still reported as Hebrew and its
        // notes still count as content.
        Assert.Equal((VerseStudyInfo.Hebrew, null), (notes.OriginalLanguage, notes.OriginalText));
        Assert.True(notes.HasContent);
        Assert.Equal(notes.NotesHtml, again.NotesHtml);
        // Only the missing original text is asked for again.
        Assert.Equal(["GET bibles/hbo_sr/html/isa.json"], app.Requests.Skip(requests));
    }

    [Fact]
    public async Task TheStudyDataIsDownloadedForOfflineUseAndDeleted()
    {
        await using var app = new ServiceFixture();
        // After the two books are downloaded and a new scope is opened, reading John 3:16 makes no
        // request. The download reports 2 books until it is deleted.
        var result = await app.Get<IVerseStudyService>().DownloadAllAsync(["isa", "jhn"]);
        app.NewScope();
        var study = app.Get<IVerseStudyService>();
        var requests = app.Requests.Count;

        var info = await study.GetAsync("jhn", 3, 16);
        var download = await study.GetDownloadAsync();
        await study.DeleteDownloadAsync();

        Assert.True(result.Succeeded, result.Error);
        Assert.True(info.HasContent && info.OriginalText is not null);
        Assert.Equal(requests, app.Requests.Count);
        Assert.Equal(2, download?.Books);
        Assert.Null(await study.GetDownloadAsync());
    }
}
