using System.Collections.Generic;
using System.Linq;

namespace Synevan.Bible.DataObjects.Catalogue
{
    /// <summary>
    /// The shareable output of a refresh, and what the UI binds to.  Translations that could not
    /// be confirmed are named in <see cref="Skipped" /> and left out.
    /// </summary>
    public sealed class BibleCatalogue
    {
        /// <summary>The host the catalogue was built for.</summary>
        public HostKind Host { get; init; }

        /// <summary>The name a translation is shown and linked under.</summary>
        /// <remarks>
        /// The English abbreviation where there is one, otherwise the identifier.
        /// </remarks>
        public static string LinkName(CatalogueTranslation translation)
        {
            // Name must not be null here: a null Name throws on the next line, after the argument
            // check has passed.
            ArgumentNullException.ThrowIfNull(translation);
            // A blank abbreviation falls back to Id; for example, an abbreviation of "  " links
            // under the identifier.
            return string.IsNullOrWhiteSpace(translation.Name.EnglishAbbrev) ? translation.Id : translation.Name.EnglishAbbrev;
        }

        /// <summary>
        /// The translation under <paramref name="key" />, whichever scheme that identifier is in.
        /// </summary>
        public CatalogueTranslation Find(string key)
        {
            // Matches on Key, not Id, ignoring case, and returns the first match or null.
            return Translations.FirstOrDefault(translation => string.Equals(translation.Key, key, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The translation called <paramref name="name" />, by its key, then by its abbreviation
        /// and then by its identifier.
        /// </summary>
        /// <remarks>
        /// It falls back to the identifier so that a version without an abbreviation still opens.
        /// </remarks>
        public CatalogueTranslation FindByName(string name)
        {
            // Null, empty or whitespace input returns null without searching.
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            // Trimmed, so " KJV " finds the same translation as "KJV".
            var wanted = name.Trim();
            // The order is Key, then abbreviation, then Id, so a key match wins over an
            // abbreviation that happens to be the same text.
            return Find(wanted)
                   ?? Translations.FirstOrDefault(translation =>
                       string.Equals(translation.Name.EnglishAbbrev, wanted, System.StringComparison.OrdinalIgnoreCase))
                   ?? Translations.FirstOrDefault(translation =>
                       string.Equals(translation.Id, wanted, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Every translation in a language.</summary>
        public IEnumerable<CatalogueTranslation> InLanguage(string languageCode)
        {
            // Case is ignored, so "EN" and "en" return the same translations.
            return Translations.Where(translation => string.Equals(translation.LanguageCode, languageCode, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The translations that were found and read.</summary>
        public IReadOnlyList<CatalogueTranslation> Translations
        {
            // Defaults to an empty array, so a catalogue that is never filled can still be
            // enumerated.
            get;
            init;
        } = System.Array.Empty<CatalogueTranslation>();

        /// <summary>
        /// The optional languages index — names and native-script names by code.  Empty rather
        /// than null where there is none.
        /// </summary>
        public IReadOnlyDictionary<string, ManifestLanguage> Languages
        {
            // Defaults to an empty dictionary, so lookups fail rather than throw.
            get;
            init;
        } = new Dictionary<string, ManifestLanguage>();

        /// <summary>
        /// The optional three-letter code per two-letter one.  Empty where there is none.
        /// </summary>
        public IReadOnlyDictionary<string, string> Language2To3
        {
            get;
            init;
        } = new Dictionary<string, string>();

        /// <summary>The book identifiers in canonical order.</summary>
        public IReadOnlyList<string> BooksOrdered
        {
            get;
            init;
        } = System.Array.Empty<string>();

        /// <summary>The English name of each book, keyed by its identifier.</summary>
        public IReadOnlyDictionary<string, string> BookNamesEnglish
        {
            get;
            init;
        } = new Dictionary<string, string>();

        /// <summary>
        /// The licences, keyed by the abbreviation a collection refers to.  A translation's
        /// licence is carried in <see cref="CatalogueTranslation.LicenseKeys" /> and resolved
        /// against this, so the full definition is held once.
        /// </summary>
        public IReadOnlyDictionary<string, LicenseDefinition> Licenses
        {
            get;
            init;
        } = new Dictionary<string, LicenseDefinition>();

        /// <summary>Where each collection stands.</summary>
        public IReadOnlyList<CollectionStatus> Collections
        {
            get;
            init;
        } = System.Array.Empty<CollectionStatus>();

        /// <summary>Translations that were surfaced but whose content could not be confirmed, and why.</summary>
        public IReadOnlyList<SkippedTranslation> Skipped
        {
            // Skipped translations are kept out of Translations, so Find never returns one.
            get;
            init;
        } = System.Array.Empty<SkippedTranslation>();

        /// <summary>An empty catalogue, so callers need not null-check.</summary>
        public static BibleCatalogue Empty
        {
            // One shared instance; every collection on it is empty.
            get;
        } = new BibleCatalogue();
    }
}
