/*
 * Checks the catalogue data objects. Combining two licence restriction sets must keep the stricter
 * value of each field, whatever the argument order. A collection manifest must deserialise from
 * the snake_case JSON that collections publish. That JSON includes licence keys and inline
 * restrictions, book selections given as true or as a list, and delivery policies per host.
 */
using System.Text.Json;
using Synevan.Bible.DataObjects.Catalogue;

namespace Synevan.Bible.Tests.DataObjects;

public class CatalogueTests
{
    [Fact]
    public void StrictestIsAsStrictAsBothLicencesTogetherWhicheverComesFirst()
    {
        var nonCommercial = new LicenseRestrictions { ForbidCommercial = true };
        var sameLicense = new LicenseRestrictions { Derivatives = DerivativesRule.SameLicense };
        var noDerivatives = new LicenseRestrictions { Derivatives = DerivativesRule.Forbidden };

        // Each field comes from a different argument, so both orders must merge them: the
        // commercial ban from one and SameLicense from the other.
        foreach (var (a, b) in new[] { (nonCommercial, sameLicense), (sameLicense, nonCommercial) })
        {
            var both = LicenseRestrictions.Strictest(a, b);
            Assert.True(both.ForbidCommercial);
            Assert.Equal(DerivativesRule.SameLicense, both.Derivatives);
        }

        // Forbidden outranks SameLicense in either order. Two empty restriction sets keep the
        // defaults: commercial use allowed and derivatives Allowed.
        Assert.Equal(DerivativesRule.Forbidden, LicenseRestrictions.Strictest(sameLicense, noDerivatives).Derivatives);
        Assert.Equal(DerivativesRule.Forbidden, LicenseRestrictions.Strictest(noDerivatives, sameLicense).Derivatives);
        var none = LicenseRestrictions.Strictest(new LicenseRestrictions(), new LicenseRestrictions());
        Assert.False(none.ForbidCommercial);
        Assert.Equal(DerivativesRule.Allowed, none.Derivatives);
    }

    [Fact]
    public void ManifestReadsTheSnakeCaseNamesTheCollectionsPublish()
    {
        const string json = """
            {"bibles": {"eng_kjv": {
                "name": {"english": "King James Version", "english_abbrev": "KJV"},
                "year": 1611, "direction": "rtl",
                "copyright": {"licenses": [{"key": "pd"}, {"inline": {"forbid_commercial": true}}],
                              "attribution": "Public domain", "attribution_url": "http://127.0.0.1/pd"},
                "tags": ["recommended"], "books_ot": true, "books_nt": ["MAT"], "partial": ["MAT"],
                "delivery": {"app": "Offline", "web": "onlineonly"}}},
             "languages": {"eng": {"english": "English", "local": "English", "population": 1500000000}},
             "licenses": {"pd": {"name": "Public Domain", "restrictions": {"derivatives": "same-license"}}}}
            """;

        // Deserialize is called without options, so the snake_case names and value forms must be
        // handled by the types themselves.
        var manifest = JsonSerializer.Deserialize<CollectionManifest>(json)!;
        var bible = manifest.AllBibles["eng_kjv"];

        Assert.Equal(("King James Version", "KJV", 1611, "rtl"), (bible.Name.English, bible.Name.EnglishAbbrev, bible.Year, bible.Direction));
        Assert.Equal(("pd", null), (bible.Copyright.Licenses[0].Key, bible.Copyright.Licenses[0].Inline));
        Assert.True(bible.Copyright.Licenses[1].Inline!.ForbidCommercial);
        Assert.Equal(("Public domain", "http://127.0.0.1/pd"), (bible.Copyright.Attribution, bible.Copyright.AttributionUrl));
        Assert.Equal(["recommended"], bible.Tags);
        // books_ot given as true reads as All, while books_nt given as a list reads as its book
        // codes.
        Assert.True(bible.BooksOt.All);
        Assert.Equal(["MAT"], bible.BooksNt.Books);
        Assert.Equal(["MAT"], bible.Partial!);
        // Delivery values match regardless of case, so Offline and onlineonly both parse. A host
        // with no entry gives null.
        Assert.Equal(DeliveryPolicy.Offline, bible.Delivery!.For(HostKind.App));
        Assert.Equal(DeliveryPolicy.OnlineOnly, bible.Delivery.For(HostKind.Web));
        Assert.Null(bible.Delivery.For(HostKind.Production));
        Assert.Equal(1500000000L, manifest.Languages["eng"].Population);
        Assert.Equal(DerivativesRule.SameLicense, manifest.Licenses["pd"].Restrictions.Derivatives);
    }
}
