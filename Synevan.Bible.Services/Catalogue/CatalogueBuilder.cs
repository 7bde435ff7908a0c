/*
 * Builds one catalogue of Bible translations from the results of loading several collections.
 * Collections that have a manifest are ordered by descending priority. Each collection's licences
 * are registered under keys prefixed with its id. Each translation is then either recorded as
 * skipped with a reason or kept as a candidate. Candidates that share an id across collections are
 * grouped so that the highest-priority one is marked preferred. The language and book lookups are
 * merged so that the first source, which is the highest-priority one, wins on any duplicate key.
 */
using System.Collections.ObjectModel;
using Synevan.Bible.DataObjects.Catalogue;

namespace Synevan.Bible.Services.Catalogue;

public static class CatalogueBuilder
{
    public static BibleCatalogue Build(IEnumerable<CollectionLoadResult> collections, CatalogueOptions options)
    {
        ArgumentNullException.ThrowIfNull(collections);
        ArgumentNullException.ThrowIfNull(options);

        // The full list is kept so that collections that failed to load (no manifest) still appear
        // in Collections, although they add nothing else.
        var all = collections.ToList();
        // The highest priority comes first: it wins in FirstWins below, and its BooksOrdered is
        // used, as its translation is preferred.
        var loaded = all.Where(c => c.Manifest is not null).OrderByDescending(c => c.Descriptor.Priority).ToList();

        // Keys take the form "collectionId:key", such as "main:cc-by". The case-insensitive
        // comparer makes "Main:CC-BY" the same entry.
        var licences = new Dictionary<string, LicenseDefinition>(StringComparer.OrdinalIgnoreCase);
        var skipped = new List<SkippedTranslation>();
        var candidates = new List<Candidate>();

        foreach (var collection in loaded)
        {
            var manifest = collection.Manifest!;

            // A collection's licences are all registered before its bibles are resolved, so a
            // bible can reference a licence declared anywhere in its own manifest. A null Licenses
            // is treated as empty.
            foreach (var (key, license) in manifest.Licenses ?? new Dictionary<string, LicenseDefinition>())
                licences[Namespaced(collection.Descriptor.Id, key)] = license;

            foreach (var (id, bible) in manifest.AllBibles)
            {
                var prefixed = Namespaced(collection.Descriptor.Id, id);

                // The first failing check gives the reason, and the translation gets exactly one
                // skipped entry. The checks run in this order: licences, then delivery, then the
                // commercial filter.
                if (!TryResolveLicences(collection, id, bible, licences, out var licenceKeys,
                        out var restrictions, out var problem))
                {
                    skipped.Add(new SkippedTranslation(prefixed, problem));
                    continue;
                }

                // A bible's own delivery setting for this host takes precedence. The
                // collection-level default is used only when that yields null.
                var delivery = bible.Delivery?.For(options.Host)
                               ?? DefaultDelivery(collection.Descriptor.Access, options.Host);

                if (delivery == DeliveryPolicy.Blocked)
                {
                    skipped.Add(new SkippedTranslation(prefixed, $"blocked on {options.Host}"));
                    continue;
                }

                if (options.HideNonCommercial && restrictions.ForbidCommercial)
                {
                    skipped.Add(new SkippedTranslation(prefixed, "non-commercial licence"));
                    continue;
                }

                candidates.Add(new Candidate(collection.Descriptor, id, bible, licenceKeys, restrictions, delivery));
            }
        }

        return new BibleCatalogue
        {
            Translations = Materialise(candidates),
            Languages = FirstWins(loaded.Select(c => c.Manifest!.Languages)),
            Language2To3 = FirstWins(loaded.Select(c => c.Manifest!.Language2To3)),
            BooksOrdered = loaded.Select(c => c.Manifest!.BooksOrdered)
                                 .FirstOrDefault(b => b is { Count: > 0 })?.ToList() ?? [],
            BookNamesEnglish = FirstWins(loaded.Select(c => c.Manifest!.BookNamesEnglish)),
            Licenses = licences,
            Collections = all.Select(Status).ToList(),
            Skipped = skipped,
            Host = options.Host
        };
    }

    /// <summary>
    /// Only a sign-in collection on a Production host gets CachedOnLogin. For example,
    /// SignInRequired on any other host gives Cacheable.
    /// </summary>
    public static DeliveryPolicy DefaultDelivery(CollectionAccess access, HostKind host) =>
        access == CollectionAccess.SignInRequired && host == HostKind.Production
            ? DeliveryPolicy.CachedOnLogin
            : DeliveryPolicy.Cacheable;

    /// <summary>
    /// The id is not escaped, so a ':' inside either part passes straight into the key.
    /// </summary>
    private static string Namespaced(string collectionId, string id) => collectionId + ":" + id;

    private static CollectionStatus Status(CollectionLoadResult collection) => new(
        collection.Descriptor.Id,
        collection.Descriptor.Name,
        collection.Manifest is not null,
        collection.FromCache,
        collection.Descriptor.Optional,
        collection.Error);

    /// <summary>
    /// Null sources are skipped. TryAdd keeps the first value seen for a key, so with sources in
    /// descending priority the higher-priority collection's entry wins. Keys use TKey's default
    /// comparer, which for strings is case-sensitive.
    /// </summary>
    private static Dictionary<TKey, TValue> FirstWins<TKey, TValue>(IEnumerable<Dictionary<TKey, TValue>> sources)
        where TKey : notnull
    {
        var merged = new Dictionary<TKey, TValue>();

        foreach (var source in sources.Where(s => s is not null))
            foreach (var (key, value) in source)
                merged.TryAdd(key, value);

        return merged;
    }

    /// <summary>
    /// Every reference must resolve, or the bible is rejected with a problem message. The
    /// restrictions of all references are folded with LicenseRestrictions.Strictest into a single
    /// set. Resolved keys are collected in order for LicenseKeys.
    /// </summary>
    private static bool TryResolveLicences(CollectionLoadResult collection, string id, ManifestBible bible,
        Dictionary<string, LicenseDefinition> licences, out List<string> licenceKeys,
        out LicenseRestrictions restrictions, out string problem)
    {
        licenceKeys = [];
        restrictions = new LicenseRestrictions();
        problem = string.Empty;

        var references = bible.Copyright.Licenses;

        if (references.Count == 0)
        {
            problem = "no licence listed";
            return false;
        }

        LicenseRestrictions? strictest = null;
        var collectionId = collection.Descriptor.Id;

        foreach (var reference in references)
        {
            LicenseRestrictions? found = null;

            // When a reference has both a Key and Inline terms, the Key is used and the Inline
            // terms are ignored.
            if (reference.Key is not null)
            {
                // The lookup is prefixed with this collection's id, so a bible can only reach
                // licences of its own collection.
                var prefixed = Namespaced(collectionId, reference.Key);

                if (!licences.TryGetValue(prefixed, out var definition))
                {
                    problem = "unknown licence '" + reference.Key + "'";
                    return false;
                }

                licenceKeys.Add(prefixed);
                found = definition.Restrictions;
            }
            else if (reference.Inline is not null)
            {
                // Inline terms are stored in the shared dictionary under a key per translation,
                // such as "main:inline:en_kjv". This lets them be listed in Licenses like any
                // named licence.
                var prefixed = Namespaced(collectionId, "inline:" + id);

                licences[prefixed] = new LicenseDefinition
                {
                    Name = "Terms given with the translation",
                    Restrictions = reference.Inline
                };

                licenceKeys.Add(prefixed);
                found = reference.Inline;
            }

            if (found is null)
            {
                problem = "licence reference is empty";
                return false;
            }

            strictest = strictest is null ? found : LicenseRestrictions.Strictest(strictest, found);
        }

        restrictions = strictest ?? new LicenseRestrictions();
        return true;
    }

    private static List<CatalogueTranslation> Materialise(List<Candidate> candidates)
    {
        var output = new List<CatalogueTranslation>();

        // Ids are grouped case-insensitively, so "en_KJV" and "en_kjv" from different collections
        // form one group. Every member of a group is output, but only the first one is preferred.
        foreach (var group in candidates.GroupBy(c => c.Id, StringComparer.OrdinalIgnoreCase))
        {
            // The highest priority value comes first and becomes the preferred entry, the same
            // order as for Languages and the other FirstWins lookups.
            var ordered = group.OrderByDescending(c => c.Collection.Priority).ToList();

            for (var i = 0; i < ordered.Count; i++)
            {
                var candidate = ordered[i];
                // ReferenceEquals compares identity rather than record value equality, so only the
                // candidate itself is excluded. Each entry lists the names of the group's other
                // collections.
                var alsoFrom = ordered.Where(o => !ReferenceEquals(o, candidate)).Select(o => o.Collection.Name).ToList();

                output.Add(ToTranslation(candidate, i == 0, alsoFrom));
            }
        }

        // Recommended entries come first, then entries sorted by English name, or by id when the
        // name is null, then by id. Within one id, the preferred entry precedes the others.
        return output
            .OrderByDescending(t => t.IsRecommended)
            .ThenBy(t => t.Name.English ?? t.Id, StringComparer.OrdinalIgnoreCase)
            .ThenBy(t => t.Id, StringComparer.OrdinalIgnoreCase)
            .ThenByDescending(t => t.IsPreferred)
            .ToList();
    }

    private static CatalogueTranslation ToTranslation(Candidate candidate, bool isPreferred, List<string> alsoFrom)
    {
        var bible = candidate.Bible;
        // LanguageCode is the text before the first underscore, so "en_kjv" gives "en". With no
        // underscore, or one at index 0 such as "_x", the whole id is used.
        var separator = candidate.Id.IndexOf('_', StringComparison.Ordinal);

        return new CatalogueTranslation
        {
            Key = Namespaced(candidate.Collection.Id, candidate.Id),
            CollectionId = candidate.Collection.Id,
            CollectionName = candidate.Collection.Name,
            Id = candidate.Id,
            LanguageCode = separator > 0 ? candidate.Id[..separator] : candidate.Id,
            Name = bible.Name,
            Year = bible.Year,
            IsRightToLeft = string.Equals(bible.Direction, "rtl", StringComparison.OrdinalIgnoreCase),
            Attribution = bible.Copyright.Attribution,
            AttributionUrl = bible.Copyright.AttributionUrl,
            LicenseKeys = candidate.LicenceKeys,
            Restrictions = candidate.Restrictions,
            Tags = bible.Tags.ToList(),
            BooksOt = bible.BooksOt,
            BooksNt = bible.BooksNt,
            PartialBooks = bible.Partial?.ToList() ?? [],
            Delivery = candidate.Delivery,
            IsPreferred = isPreferred,
            AlsoAvailableFrom = alsoFrom,
            ContentUrl = candidate.Collection.ContentBaseUrl + "/bibles/" + candidate.Id + "/html/"
        };
    }

    /// <summary>
    /// Holds one translation that has passed every filter, together with its resolved licence keys,
    /// combined restrictions and delivery policy. It waits here until Materialise groups candidates
    /// by id.
    /// </summary>
    private sealed record Candidate(CollectionDescriptor Collection, string Id, ManifestBible Bible,
        List<string> LicenceKeys, LicenseRestrictions Restrictions, DeliveryPolicy Delivery);
}
