using System;
using System.Collections.Generic;
using System.Linq;

namespace Synevan.Bible.DataObjects.Catalogue
{
    /// <summary>
    /// The languages the catalogue carries, shaped for a language picker.
    /// </summary>
    public static class CatalogueLanguages
    {
        /// <summary>How many to list before offering to reveal the rest.</summary>
        public const int Top = 10;

        /// <summary>The languages a catalogue carries, in the names this host's languages index gives them.</summary>
        public static IReadOnlyList<LanguageEntry> Of(BibleCatalogue catalogue)
        {
            System.ArgumentNullException.ThrowIfNull(catalogue);
            // Groups by code without regard to case; each group's key takes the first spelling
            // seen.
            return catalogue.Translations.GroupBy(translation => translation.LanguageCode, System.StringComparer.OrdinalIgnoreCase).Select(group =>
            {
                /* The index's English name where it has one, the code where not,
                   and the local name only where it differs from the English one. */
                catalogue.Languages.TryGetValue(group.Key, out var entry);
                var english = string.IsNullOrWhiteSpace(entry?.English) ? group.Key : entry.English;
                // Local is kept only when it differs from English, so "English"/"English" gives
                // null.
                var local = !string.IsNullOrWhiteSpace(entry?.Local) && entry.Local != entry.English ? entry.Local : null;
                // The count includes only preferred copies, so a translation also offered by
                // another collection is counted once. A language with no population figure takes 0
                // and sorts last.
                return new LanguageEntry(group.Key, english, local, group.Count(translation => translation.IsPreferred), entry?.Population ?? 0L);
            }).ToList();
        }

        /// <summary>
        /// The languages the picker offers for what has been typed: when nothing is typed, all of
        /// them, most spoken first unless <paramref name="showAll" /> was asked for; otherwise the
        /// ones whose label contains the text or whose code begins with it.  Anything but the
        /// most-spoken list is in alphabetical order.
        /// </summary>
        public static IReadOnlyList<LanguageEntry> Filter(IReadOnlyList<LanguageEntry> languages, string term, bool showAll)
        {
            // A null term counts as empty.
            ArgumentNullException.ThrowIfNull(languages);
            var typed = term?.Trim() ?? string.Empty;
            // With nothing typed, every language matches.
            var matching = languages.Where(language => typed.Length == 0 || language.Label.Contains(typed, StringComparison.OrdinalIgnoreCase) || language.Code.StartsWith(typed, StringComparison.OrdinalIgnoreCase));
            // Typing or showAll gives an alphabetical list; otherwise the list runs from most
            // spoken down.
            if (typed.Length > 0 || showAll)
            {
                return matching.OrderBy(language => language.English, StringComparer.CurrentCultureIgnoreCase).ToList();
            }
            // Languages with the same population, such as all the zero ones, fall back to
            // alphabetical order.
            return matching.OrderByDescending(language => language.Population).ThenBy(language => language.English, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>The shorter, fuller name of a translation for the version list.</summary>
        public static string VersionLabel(CatalogueTranslation translation)
        {
            ArgumentNullException.ThrowIfNull(translation);
            if (!string.IsNullOrWhiteSpace(translation.Name.EnglishAbbrev))
            {
                // For example, "KJV — King James Version".
                return translation.Name.EnglishAbbrev + " — " + translation.Name.English;
            }
            // With no English name either, the identifier is shown.
            return translation.Name.English ?? translation.Id;
        }
    }
}
