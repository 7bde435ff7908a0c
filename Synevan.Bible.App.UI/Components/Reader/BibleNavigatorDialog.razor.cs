/*
 * Code-behind for a MudBlazor dialog that takes the book list and the current reading position as
 * parameters. Pick closes the dialog with a NavTarget as its Ok result.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using MudBlazor.Services;

namespace Synevan.Bible.App.UI.Components.Reader;

public partial class BibleNavigatorDialog : ComponentBase
{
  [Parameter]
  public IReadOnlyList<BookEntry> Books { get; set; } = Array.Empty<BookEntry>();

  [Parameter]
  public string BookCode { get; set; }

  [Parameter]
  public int Chapter { get; set; }

  [Parameter]
  public int ChapterCount { get; set; }

  [Parameter]
  public int VerseCount { get; set; }

  [Parameter]
  public int? Verse { get; set; }

  [Parameter]
  public bool ShowSearch { get; set; }

  [CascadingParameter]
  private IMudDialogInstance MudDialog { get; set; } = default!;

  private string _search = string.Empty;

  /// <summary>
  /// Closes through the cascaded dialog instance, so the caller awaiting the dialog gets the target
  /// as the result data.
  /// </summary>
  private void Pick(NavTarget target) => MudDialog.Close(DialogResult.Ok(target));
}
