/*
 * Tests for SearchText. Terms turns a query into distinct lower-case words and quoted phrases, and
 * Normalise folds text into a form that can be compared. Matches needs every term to be present,
 * and Marks maps each find back to a start and length in the original, unnormalised text.
 */
using Synevan.Bible.DataObjects.Search;

namespace Synevan.Bible.Tests.DataObjects;

public class SearchTextTests
{
    [Fact]
    public void TermsKeepQuotedPhrasesTogether()
    {
        // "love" appears twice but is kept once. The double space inside the phrase collapses to
        // one.
        Assert.Equal(["love", "one another"], SearchText.Terms("Love \"one  another\" love"));
        // A curly opening quote with no closing quote still groups everything after it.
        Assert.Equal(["grace", "through faith"], SearchText.Terms("grace “through faith"));
        Assert.Empty(SearchText.Terms(" \"\" - "));
    }

    [Fact]
    public void NormaliseStripsMarksVowelsAndPunctuation()
    {
        Assert.Equal("jesus wept", SearchText.Normalise(" Jésus  wept. "));
        // The apostrophe is removed without leaving a gap, and the lone dashes are dropped.
        Assert.Equal("the lords day", SearchText.Normalise("The Lord’s -- day"));
        Assert.Equal("בראשית ברא", SearchText.Normalise("בְּרֵאשִׁ֖ית בָּרָ֣א"));
    }

    [Fact]
    public void MatchesNeedsEveryTerm()
    {
        var verse = SearchText.Normalise("Love one another, as I have loved you.");

        Assert.True(SearchText.Matches(verse, SearchText.Terms("loved \"one another\"")));
        Assert.False(SearchText.Matches(verse, SearchText.Terms("love hate")));
        // An empty term list never matches.
        Assert.False(SearchText.Matches(verse, []));
    }

    [Fact]
    public void MarksLieInTheOriginalText()
    {
        const string text = "Love one another, as I have loved you.";

        // "love" is also found inside "loved" at index 28, with a length of 4.
        Assert.Equal([new SearchMark(0, 4), new SearchMark(5, 11), new SearchMark(28, 4)],
            SearchText.Marks(text, SearchText.Terms("love \"one another\"")));
        // Overlapping finds make one mark, and a decomposed accent stays inside it.
        Assert.Equal([new SearchMark(5, 11)], SearchText.Marks(text, ["one an", "another"]));
        Assert.Equal([new SearchMark(4, 6)], SearchText.Marks("and Je\u0301sus wept", ["jesus"]));
    }
}
