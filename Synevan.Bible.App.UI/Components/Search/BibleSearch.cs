/*
 * Holds the search screen's state and draws it. OnInitializedAsync checks the open book against
 * the translation, asks the search service once for a scope, and replays any remembered query.
 * Each query or switch change goes through RunAsync, which cancels the previous search's token
 * before starting a new one. Only the newest search may store its answer or clear the busy flag,
 * and BuildRenderTree draws from that state.
 */
namespace Synevan.Bible.App.UI.Components.Search;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Synevan.Bible.DataObjects.Catalogue;
using Synevan.Bible.DataObjects.Reading;
using Synevan.Bible.DataObjects.Search;
using Synevan.Bible.Interfaces.Services;

// =====================================================================
// BibleSearch, the search screen inside the dialog.
//
// A text box (autofocused), a scope line saying exactly what is going
// to be searched, and the answer: a count ("12 verses"), then the
// verses as a quiet list, each with its reference bold and its text
// under it, the words found standing out as highlighter.
//
// Every keystroke waits a third of a second and then searches; a new
// keystroke cancels the search still running, so no answer that has
// already been overtaken ever arrives. When the Bible itself cannot be
// read from (an online translation), it says that in words, and links
// to where it can be downloaded. The scope switch only appears when
// there is an open book to narrow to.
// =====================================================================
public sealed class BibleSearch : ComponentBase, IDisposable
{
	/// <summary>
	/// How many hits we ask for, and show.
	/// </summary>
	private const int MaxShown = 200;

	/// <summary>
	/// Lives as long as the component. Each search's source is linked to it, so cancelling it in
	/// Dispose also stops whatever search is running.
	/// </summary>
	private readonly CancellationTokenSource _lifetime = new();
	/// <summary>
	/// The source for the search in flight, or null when the query is empty. RunAsync replaces it
	/// on every run.
	/// </summary>
	private CancellationTokenSource? _search;
	/// <summary>
	/// The open book's code in lower case, kept only if the translation has that book; otherwise
	/// null.
	/// </summary>
	private string? _book;
	private string? _query;
	private bool _onlyBook;
	/// <summary>
	/// Set once in OnInitializedAsync and never recomputed. It decides the scope line, the switch,
	/// the online notice and the help text.
	/// </summary>
	private SearchScope _scope;
	/// <summary>
	/// Kept while the next search runs, so the old list stays under the progress bar until a newer
	/// answer replaces it.
	/// </summary>
	private SearchResult? _result;
	private bool _searching;

	/// <summary>
	/// The default only stands in until the parent passes the real catalogue.
	/// </summary>
	[Parameter, EditorRequired]
	public BibleCatalogue Catalogue { get; set; } = BibleCatalogue.Empty;

	/// <summary>
	/// Must be set by the parent; the null! default would fail at the first use of its name.
	/// </summary>
	[Parameter, EditorRequired]
	public CatalogueTranslation Translation { get; set; } = null!;

	/// <summary>The open book's code; enables the "only this book" switch.</summary>
	[Parameter]
	public string? Book { get; set; }

	/// <summary>The dialog's own memory of the query, so reopening shows it.</summary>
	[Parameter]
	public string? InitialQuery { get; set; }

	/// <summary>
	/// Invoked with the hit whose button was pressed.
	/// </summary>
	[Parameter]
	public EventCallback<SearchHit> OnOpen { get; set; }

	/// <summary>
	/// Raised with each new query before it is searched, so the parent can keep it for reopening.
	/// </summary>
	[Parameter]
	public EventCallback<string> QueryChanged { get; set; }

	/// <summary>
	/// Supplies both the scope at start and every search.
	/// </summary>
	[Inject]
	private ISearchService Searches { get; set; } = null!;

	/// <summary>
	/// Falls back to the upper-case code when the catalogue has no English name, so "jhn" with no
	/// entry reads "JHN".
	/// </summary>
	private string? BookName => _book is null ? null : this.Catalogue.BookNamesEnglish.GetValueOrDefault(_book, _book.ToUpperInvariant());

	/// <summary>
	/// Any scope other than Book or Bible falls to the last arm. With Bible scope, the book is
	/// named only while the "only this book" switch is on.
	/// </summary>
	private string ScopeText => _scope switch
	{
		SearchScope.Book => "Searching " + BookName + " in " + Translation.Name.English,

		SearchScope.Bible when _onlyBook && BookName is not null => "Searching " + BookName + " in " + Translation.Name.English,

		SearchScope.Bible => "Searching all of " + Translation.Name.English,

		_ => Translation.Name.English + " cannot be searched from here"
	};

	/// <summary>
	/// Names the searched terms in the "no verses" message.
	/// </summary>
	private string SearchTermsText
	{
		get
		{
			var searchTerms = SearchText.Terms(_query);

			// A null or empty term list gives "those words". The terms light and world give
			// "light" and "world", each in quotes, joined by "and".
			return searchTerms is not { Count: > 0 } ? "those words" : string.Join(" and ", searchTerms.Select(t => $"\"{t}\""));
		}
	}

	public void Dispose()
	{
		// Cancel comes before Dispose so a running search sees the cancellation through its linked
		// token.
		this._lifetime.Cancel();
		this._lifetime.Dispose();
		this._search?.Dispose();
	}

	protected override async Task OnInitializedAsync()
	{
		// The book code is trimmed and lowered, so " JHN " matches "jhn".
		var book = this.Book?.Trim().ToLowerInvariant();

		// An unknown or missing code leaves _book null, which hides the switch and the book name.
		this._book = book != null && this.Translation.BookCodes(this.Catalogue.BooksOrdered).Contains(book) ? book : null;

		this._scope = await this.Searches.GetScopeAsync(this.Translation, this._book);

		this._query = this.InitialQuery;

		// Replays the remembered query from reopening. A blank one shows the help text instead.
		if (!string.IsNullOrWhiteSpace(this._query)) await this.RunAsync();
	}

	/// <summary>
	/// Splits a hit's text into plain and marked runs. Marks are taken in order, each starting at
	/// or after the end of the one before. For "In the beginning" with one mark at 4, length 3, the
	/// runs are "In " plain, "the" marked and " beginning" plain.
	/// </summary>
	private static IEnumerable<(string Text, bool Marked)> Pieces(SearchHit hit)
	{
		var at = 0;

		foreach (var mark in hit.Marks)
		{
			// Skips an empty plain run when a mark starts right where the last ended.
			if (mark.Start > at) yield return (hit.Text[at..mark.Start], false);

			yield return (hit.Text.Substring(mark.Start, mark.Length), true);

			at = mark.Start + mark.Length;
		}

		// Yields the tail after the last mark, or all the text when there are no marks.
		if (at < hit.Text.Length) yield return (hit.Text[at..], false);
	}

	/// <summary>
	/// Uses the same name fallback as BookName, for a single verse.
	/// </summary>
	private string Reference(SearchHit hit) => VerseReference.Format(this.Catalogue.BookNamesEnglish.GetValueOrDefault(hit.Book, hit.Book.ToUpperInvariant()), hit.Chapter, [hit.Verse]);

	private async Task OnQueryChangedAsync(string value)
	{
		this._query = value;

		// The parent hears the query before the search starts, so its copy is current even if this
		// search is later cancelled.
		await this.QueryChanged.InvokeAsync(value);

		await this.RunAsync();
	}

	private async Task OnOnlyBookChangedAsync(bool value)
	{
		this._onlyBook = value;

		await this.RunAsync();
	}

	private async Task RunAsync()
	{
		// The old search is cancelled and released before anything else, so its answer can no
		// longer be stored.
		if (this._search != null)
		{
			await this._search.CancelAsync();

			this._search.Dispose();
		}

		// An empty or blank query clears the answer and the bar. It starts no search.
		if (string.IsNullOrWhiteSpace(this._query))
		{
			this._search = null;

			this._result = null;

			this._searching = false;

			return;
		}

		// Linked to _lifetime so that disposing the component also cancels this search.
		this._search = CancellationTokenSource.CreateLinkedTokenSource(this._lifetime.Token);

		// Copied now, because _search may be replaced by a newer run before the await returns.
		var token = this._search.Token;

		this._searching = true;

		try
		{
			var result = await this.Searches.SearchAsync(this.Translation, this._query!, this._book, this._onlyBook, MaxShown, token);

			// A search overtaken while awaiting drops its answer, keeping the newer one.
			if (!token.IsCancellationRequested) this._result = result;
		}
		catch (OperationCanceledException) { }
		finally
		{
			// A cancelled search leaves the flag alone, because the run that cancelled it already
			// set it for itself.
			if (!token.IsCancellationRequested) this._searching = false;
		}
	}

	protected override void BuildRenderTree(RenderTreeBuilder __builder)
	{
		__builder.OpenElement(0, "div");

		__builder.AddAttribute(1, "class", "bible-search");

		__builder.OpenElement(2, "div");

		__builder.AddAttribute(3, "class", "bible-search-top");

		// The words. Immediate, so every letter counts; debounced, it
		// waits a third of a second and it is that quiet moment that
		// gets searched.
		__builder.OpenComponent<MudTextField<string>>(4);

		// Starts from the remembered query when the dialog is reopened.
		__builder.AddComponentParameter(5, "Value", _query);

		__builder.AddComponentParameter(
			6,
			"ValueChanged",
			EventCallback.Factory.Create<string>(
				this,
				this.OnQueryChangedAsync));

		__builder.AddComponentParameter(7, "Immediate", true);

		__builder.AddComponentParameter(
			8,
			"DebounceInterval",
			300d);

		__builder.AddComponentParameter(9, "Clearable", true);

		__builder.AddComponentParameter(10, "AutoFocus", true);

		__builder.AddComponentParameter(
			11,
			"Variant",
			Variant.Outlined);

		__builder.AddComponentParameter(
			12,
			"Margin",
			Margin.Dense);

		__builder.AddComponentParameter(
			13,
			"Adornment",
			Adornment.Start);

		__builder.AddComponentParameter(
			14,
			"AdornmentIcon",
			Icons.Material.Filled.Search);

		__builder.AddComponentParameter(
			15,
			"Placeholder",
			"Words to find, or a phrase in quotes");

		__builder.AddComponentParameter(
			16,
			"aria-label",
			"Words to find");

		__builder.AddComponentParameter(
			17,
			"Class",
			"search-box");

		__builder.CloseComponent();

		__builder.AddMarkupContent(18, "\n\n        ");

		__builder.OpenElement(19, "div");

		__builder.AddAttribute(20, "class", "search-scope");

		__builder.OpenElement(21, "span");

		__builder.AddContent(22, this.ScopeText);

		__builder.CloseElement();

		// The switch needs whole-Bible scope and a valid open book to narrow to.
		if (this._scope == SearchScope.Bible && this.BookName is not null)
		{
			__builder.OpenComponent<MudSwitch<bool>>(23);

			__builder.AddComponentParameter(24, "Value", this._onlyBook);

			__builder.AddComponentParameter(
				25,
				"ValueChanged",
				EventCallback.Factory.Create<bool>(
					this,
					this.OnOnlyBookChangedAsync));

			__builder.AddComponentParameter(26, "Color", Color.Primary);

			__builder.AddComponentParameter(
				27,
				"Label",
				"Only " + this.BookName);

			__builder.CloseComponent();
		}

		__builder.CloseElement();

		__builder.CloseElement();

		// Shown for every scope but Bible, including one where nothing can be searched.
		if (this._scope != SearchScope.Bible)
		{
			__builder.OpenComponent<MudText>(28);

			__builder.AddComponentParameter(29, "Typo", Typo.button);

			__builder.AddComponentParameter(30, "Class", "d-block mb-2");

			__builder.AddAttribute(
				31,
				"ChildContent",
				(RenderFragment)(__builder2 =>
				{
					__builder2.AddContent(32, this.Translation.Name.EnglishAbbrev);

					__builder2.AddContent(33, " is read online, so only ");

					__builder2.AddContent(34, this.BookName is null ? "an open book" : this.BookName);

					__builder2.AddMarkupContent(35, " can be searched.\n            To search the whole Bible, ");

					__builder2.OpenComponent<MudLink>(36);

					__builder2.AddComponentParameter(37, "Href", "settings/versions");

					__builder2.AddAttribute(38, "ChildContent", (RenderFragment)(__builder3 =>
					{
						__builder3.AddContent(39, "download it");
					}));

					__builder2.CloseComponent();

					__builder2.AddMarkupContent(40, ".\n        ");
				}));

			__builder.CloseComponent();
		}

		// The quiet bar, over the answer that is already there, so the
		// screen does not jump while the next one comes.
		if (this._searching)
		{
			__builder.OpenComponent<MudProgressLinear>(41);

			__builder.AddComponentParameter(42, "Indeterminate", true);

			__builder.AddComponentParameter(43, "Color", Color.Primary);

			__builder.AddComponentParameter(44, "Class", "mb-2");

			__builder.AddComponentParameter(45, "aria-label", "Searching");

			__builder.CloseComponent();
		}

		var result = this._result;

		if (result is not null)
		{
			// An error message takes the place of both the count and the list.
			if (result.Error is not null)
			{
				__builder.OpenComponent<MudAlert>(46);

				__builder.AddComponentParameter(47, "Severity", Severity.Warning);

				__builder.AddComponentParameter(48, "Dense", true);

				__builder.AddComponentParameter(49, "Class", "mb-2");

				__builder.AddAttribute(
					50,
					"ChildContent",
					(RenderFragment)(__builder2 =>
					{
						__builder2.AddContent(51, result.Error);
					}));

				__builder.CloseComponent();
			}
			else if (result.Total == 0)
			{
				__builder.OpenComponent<MudText>(52);

				__builder.AddComponentParameter(53, "Typo", Typo.body2);

				__builder.AddComponentParameter(54, "Class", "mud-text-secondary");

				__builder.AddAttribute(55, "ChildContent", (RenderFragment)(__builder2 =>
				{
					__builder2.AddContent(56, "No verses have ");

					__builder2.AddContent(57, this.SearchTermsText);

					__builder2.AddContent(58, ".");

				}));

				__builder.CloseComponent();
			}
			else
			{
				__builder.OpenComponent<MudText>(59);

				__builder.AddComponentParameter(60, "Typo", Typo.body2);

				__builder.AddComponentParameter(61, "Class", "mb-2");

				__builder.AddComponentParameter(62, "aria-live", "polite");

				__builder.AddAttribute(
					63,
					"ChildContent",
					(RenderFragment)(__builder2 =>
					{
						// Values above 1 use N0 grouping, so 1234 reads "1,234 verses" under an
						// English culture.
						__builder2.AddContent(
							64,
							result.Total == 1
								? "1 verse"
								: result.Total.ToString("N0") + " verses");

						// Appended only when the service found more than it returned. With
						// MaxShown 200 and a total of 350, this reads ", showing the first 200".
						__builder2.AddContent(65, result.Total > result.Hits.Count ? ", showing the first " + result.Hits.Count.ToString() : null);

					}));

				__builder.CloseComponent();

				__builder.OpenElement(66, "div");

				__builder.AddAttribute(67, "class", "set-card");

				__builder.OpenElement(68, "ul");

				__builder.AddAttribute(69, "class", "search-list");

				foreach (var hit in result.Hits)
				{
					__builder.OpenElement(70, "li");

					// Keyed by book, chapter and verse, so each list item stays matched to its
					// verse when a new answer is rendered.
					__builder.SetKey($"{hit.Book}.{hit.Chapter}.{hit.Verse}");

					__builder.OpenElement(71, "button");

					__builder.AddAttribute(72, "type", "button");

					__builder.AddAttribute(73, "class", "search-hit");

					// Each loop pass has its own hit, so every button opens its own verse.
					__builder.AddAttribute(
						74,
						"onclick",
						EventCallback.Factory.Create<MouseEventArgs>(
							this,
							() => this.OnOpen.InvokeAsync(hit)));

					__builder.OpenElement(75, "span");

					__builder.AddAttribute(76, "class", "search-ref");

					__builder.AddContent(77, this.Reference(hit));

					__builder.CloseElement();

					__builder.AddMarkupContent(78, "\n                                ");

					__builder.OpenElement(79, "span");

					__builder.AddAttribute(80, "class", "search-text");

					// Marked runs go into mark elements for the highlight. Plain runs are added as
					// text.
					foreach (var (text, marked) in Pieces(hit))
						if (marked)
						{
							__builder.OpenElement(81, "mark");

							__builder.AddContent(82, text);

							__builder.CloseElement();
						}
						else
						{
							__builder.AddContent(83, text);
						}

					__builder.CloseElement();

					__builder.CloseElement();

					__builder.CloseElement();
				}

				__builder.CloseElement();

				__builder.CloseElement();
			}
		}
		else if (_scope != SearchScope.None)
		{
			__builder.OpenComponent<MudText>(84);

			__builder.AddComponentParameter(85, "Typo", Typo.body2);

			__builder.AddComponentParameter(86, "Class", "mud-text-secondary");

			__builder.AddAttribute(87, "ChildContent", (RenderFragment)(__builder2 =>
			{
				__builder2.AddContent(88, "Type a word to find every verse that has it. More words narrow the search; \"words in quotes\" must come together.");

			}));

			__builder.CloseComponent();
		}

		__builder.CloseElement();
	}
}
