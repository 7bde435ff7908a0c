namespace Synevan.Bible.DataObjects.Catalogue;

/// <summary>
///     Represents a single language option for download filtering in the Download page's Language
///     filter dropdown, corresponding to one entry from the manifest's <c>language_list</c> array.
///     <para>
///         <see cref="Local" /> is nullable because the manifest sometimes omits the native-script
///         name. The <see cref="Label" /> computed property handles this fallback transparently.
///     </para>
/// </summary>
/// <param name="Code">BCP-47 or ISO 639-3 language code used as the filter key (e.g. "en", "eng", "spa", "tbo").</param>
/// <param name="English">English name of the language as listed in the manifest (e.g. "English", "Spanish", "Tboli").</param>
/// <param name="Local">
///     Native-script name of the language written in its own script (e.g. "English", "Español"),
///     or <c>null</c> when the manifest omits it.
/// </param>
/// <param name="Count">Number of files present for this language across all licensed manifest entries; used to show
///     how much content will result from selecting this language.</param>
/// <param name="Population">
///     Estimated number of fluent speakers from the manifest's <c>language_list.population</c> field,
///     or <c>0</c> when the value was absent or could not be parsed as a number.
/// </param>
public sealed record LanguageEntry(string Code, string English, string? Local, int Count, long Population)
{
    /// <summary>
    ///     Display label shown in the Language filter dropdown, in the form "Local (English)" when
    ///     the native-script name is available, or the English name alone as a fallback.
    ///     <para>
    ///         Example: English with Local "English" → "English (English)";
    ///         Spanish with Local "Español" → "Español (Spanish)";
    ///         Tboli with no Local → "Tboli"
    ///     </para>
    /// </summary>
    public string Label => Local is not null ? $"{Local} ({English})" : English;
}
