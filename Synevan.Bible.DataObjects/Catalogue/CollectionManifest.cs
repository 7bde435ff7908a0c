using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace Synevan.Bible.DataObjects.Catalogue
{
    /// <summary>
    /// The catalogue document at the root of a collection — the translations with how to reach
    /// them, and the licences the host holds for them.
    /// </summary>
    public sealed class CollectionManifest
    {
        /// <summary>
        /// The translations the collection holds.
        /// </summary>
        /// <remarks>
        /// Read together with <see cref="Translations" />; this name is preferred.
        /// </remarks>
        [JsonPropertyName("bibles")]
        public Dictionary<string, ManifestBible> Bibles
        {
            // Filled from "bibles"; when both keys are present, this one is used.
            get;
            set;
        }

        /// <summary>
        /// The same dictionary under its other name, used when <see cref="Bibles" /> is absent.
        /// </summary>
        [JsonPropertyName("translations")]
        public Dictionary<string, ManifestBible> Translations
        {
            // Used only when "bibles" is missing.
            get;
            set;
        }

        /// <summary>
        /// Language codes to language names.
        /// </summary>
        /// <remarks>
        /// Optional.  A collection that omits it has the same languages, which the client keeps
        /// showing under their codes.
        /// </remarks>
        [JsonPropertyName("languages")]
        public Dictionary<string, ManifestLanguage> Languages
        {
            // Null when the file leaves it out; callers must allow for that.
            get;
            set;
        }

        /// <summary>ISO 639-1 to ISO 639-3 code mappings.</summary>
        [JsonPropertyName("language2to3")]
        public Dictionary<string, string> Language2To3
        {
            get;
            set;
        }

        /// <summary>ISO codes of the most widely spoken languages, most spoken first.</summary>
        [JsonPropertyName("languages_most_spoken")]
        public Collection<string> LanguagesMostSpoken
        {
            get;
            set;
        }

        /// <summary>
        /// The book identifiers in canonical order.
        /// </summary>
        [JsonPropertyName("books_ordered")]
        public Collection<string> BooksOrdered
        {
            get;
            set;
        }

        /// <summary>Book identifier to English display name, e.g. <c>"genesis" → "Genesis"</c>.</summary>
        [JsonPropertyName("book_names_english")]
        public Dictionary<string, string> BookNamesEnglish
        {
            get;
            set;
        }

        /// <summary>
        /// Every licence the collection applies, keyed by its abbreviation.
        /// A translation's <see cref="ManifestBible.LicenseKeys" /> refer into this.
        /// </summary>
        [JsonPropertyName("licenses")]
        public Dictionary<string, LicenseDefinition> Licenses
        {
            get;
            set;
        }

        /// <summary>
        /// Whichever of the two translation keys the file uses, for the read path that does
        /// not care which one it was.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyDictionary<string, ManifestBible> AllBibles
        {
            get
            {
                // Prefers Bibles even when it is empty, so an empty "bibles" hides a filled
                // "translations".
                // Never null; with neither key present, a new empty dictionary is returned.
                return Bibles ?? Translations ?? new Dictionary<string, ManifestBible>();
            }
        }
    }
}
