/*
 * Lets the user choose a translation in two steps: a language first, then one of that language's
 * preferred versions. Choosing a version closes the dialog with that CatalogueTranslation.
 * OnInitialized builds the language list from the catalogue and starts at the language of any
 * already selected translation. One search string filters both the languages and the version
 * labels, so switching between the steps clears it.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

using Synevan.Bible.DataObjects;
using Synevan.Bible.DataObjects.Catalogue;

namespace Synevan.Bible.App.UI.Components.Reader;

public partial class TranslationDialog : ComponentBase
{
  private const int Limit = 10;

  [Parameter]
  public BibleCatalogue Catalogue { get; set; } = BibleCatalogue.Empty;

  /// <summary>The translation currently chosen.</summary>
  [Parameter]
  public CatalogueTranslation? Selected { get; set; }

  [CascadingParameter]
  private IMudDialogInstance MudDialog { get; set; } = default!;

  private IReadOnlyList<LanguageEntry> _languages = Array.Empty<LanguageEntry>();
  private IReadOnlyList<LanguageEntry> _matchingLanguages = Array.Empty<LanguageEntry>();
  private string _search = string.Empty;
  private string? _language;
  private bool _showAll;

  protected override void OnInitialized()
  {
    _languages = CatalogueLanguages.Of(Catalogue);
    _language = Selected?.LanguageCode;
    ApplyFilter();
  }

  /// <summary>
  /// Only caps the list before Show all is used and while the search is empty. For example, 25
  /// matches gives 15 hidden languages and 7 matches gives 0.
  /// </summary>
  private int HiddenLanguages => !_showAll && _search.Length == 0 ? Math.Max(0, _matchingLanguages.Count - Limit) : 0;

  private static string VersionLabel(CatalogueTranslation t) => CatalogueLanguages.VersionLabel(t);

  /// <summary>
  /// Falls back to the raw code when no language entry matches it, ignoring case.
  /// </summary>
  private string LanguageName(string code) =>
    _languages.FirstOrDefault(l => string.Equals(l.Code, code, StringComparison.OrdinalIgnoreCase))?.English ?? code;

  private IEnumerable<LanguageEntry> ShownLanguages() =>
    HiddenLanguages > 0 ? _matchingLanguages.Take(Limit) : _matchingLanguages;

  private IEnumerable<CatalogueTranslation> ShownVersions()
  {
    string term = _search.Trim();

    // With no language chosen, an empty code is passed. Only preferred versions whose label
    // contains the trimmed term, ignoring case, are kept.
    return Catalogue.InLanguage(_language ?? string.Empty)
               .Where(t => t.IsPreferred)
               .Where(t => term.Length == 0 || VersionLabel(t).Contains(term, StringComparison.OrdinalIgnoreCase));
  }

  private void ApplyFilter() => _matchingLanguages = CatalogueLanguages.Filter(_languages, _search, _showAll);

  private void OnSearchChanged(string value)
  {
    _search = value ?? string.Empty;
    ApplyFilter();
  }

  private void ShowAll()
  {
    _showAll = true;
    ApplyFilter();
  }

  private void ChooseLanguage(string code)
  {
    _language = code;
    // Clears the language search so it does not also filter the versions. The language list is not
    // refiltered here; BackToLanguages does that.
    _search = string.Empty;
  }

  private void BackToLanguages()
  {
    _language = null;
    _search = string.Empty;
    _showAll = false;
    ApplyFilter();
  }

  private void Choose(CatalogueTranslation translation) => MudDialog.Close(DialogResult.Ok(translation));
}
