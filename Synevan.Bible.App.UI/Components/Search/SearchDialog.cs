namespace Synevan.Bible.App.UI.Components.Search;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Search;

// =====================================================================
// SearchDialog, finding a verse by its words.
//
// It hosts BibleSearch inside a dialog, returning the chosen verse and
// the words searched for, so the reader can open the verse and bring
// the dialog back with the same search, having lost none of it.
// Dismissal is the dialog's business (Escape, the X, tapping outside).
// =====================================================================
public sealed record SearchDialogResult(SearchHit Hit, string Query);

public class SearchDialog : ComponentBase
{
	[CascadingParameter]
	private IMudDialogInstance MudDialog { get; set; } = null!;

	[Parameter, EditorRequired]
	public BibleCatalogue Catalogue { get; set; } = BibleCatalogue.Empty;

	[Parameter, EditorRequired]
	public CatalogueTranslation Translation { get; set; } = null!;

	/// <summary>The open book's code, when there is one to narrow to.</summary>
	[Parameter]
	public string? Book { get; set; }

	/// <summary>The dialog's own memory of the query, so reopening shows it.</summary>
	[Parameter]
	public string? Query { get; set; }

	/// <summary>
	/// Query is whatever BibleSearch last reported (it reports before searching) or the query the
	/// dialog opened with. A hit can only exist after a non-blank query has run.
	/// </summary>
	private void Open(SearchHit hit) => this.MudDialog.Close(DialogResult.Ok(new SearchDialogResult(hit, this.Query!)));

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenComponent<MudDialog>(0);

		__builder.AddComponentParameter(1, "Class", "search-dialog");

		__builder.AddComponentParameter(2, "ContentClass", "search-dialog-content");

		__builder.AddAttribute(
			3,
			"TitleContent",
			(RenderFragment)(__builder2 =>
			{
				__builder2.OpenComponent<MudText>(4);

				__builder2.AddComponentParameter(5, "Typo", Typo.h6);

				__builder2.AddAttribute(6, "ChildContent", (RenderFragment)(__builder3 =>
				{
					__builder3.AddContent(7, "Search");
				}));

				__builder2.CloseComponent();
			}));

		__builder.AddAttribute(
			8,
			"DialogContent",
			(RenderFragment)(__builder2 =>
			{
				__builder2.OpenComponent<BibleSearch>(9);

				__builder2.AddComponentParameter(10, "Catalogue", Catalogue);

				__builder2.AddComponentParameter(11, "Translation", Translation);

				// The book is passed as given, and BibleSearch checks it against the translation.
				__builder2.AddComponentParameter(12, "Book", Book);

				__builder2.AddComponentParameter(13, "InitialQuery", Query);

				// Setting Query re-renders the dialog and passes the value on as InitialQuery.
				// BibleSearch reads that only at start, so typing does not loop back.
				__builder2.AddComponentParameter(
					14,
					"QueryChanged",
					EventCallback.Factory.Create<string>(
						this,
						(string q) => this.Query = q));

				__builder2.AddComponentParameter(
					15,
					"OnOpen",
					EventCallback.Factory.Create<SearchHit>(
						this,
						this.Open));

				__builder2.CloseComponent();
			}));

		__builder.CloseComponent();
	}
}
