/*
 * Shows a dialog for writing or editing a note against a reference and reports the outcome through
 * the dialog result. The incoming Note seeds a private working copy, _text, which the text field
 * edits. The buttons then close with that copy trimmed, close with an empty string to delete, or
 * cancel. A caller can read an empty Ok result as a deletion and a cancelled result as no change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Synevan.Bible.App.UI.Components.Reader;

public class NoteDialog : ComponentBase
{
    [CascadingParameter] private IMudDialogInstance? MudDialog { get; set; }

    [Parameter] public string Note { get; set; } = null!;
    [Parameter] public string Reference { get; set; } = string.Empty;
    [Parameter] public string? Hint { get; set; }

    /// <summary>
    /// Tests the note that was passed in, not the edited text, so Delete appears only when an
    /// existing note was opened. A note made only of spaces counts as no note.
    /// </summary>
    private bool HasNote => !string.IsNullOrWhiteSpace(Note);

    private string _text = string.Empty;

    /// <summary>
    /// The parameter is copied only once, when the component is initialised, so later re-renders
    /// keep the user's edits instead of resetting them to Note. A null Note becomes an empty
    /// string.
    /// </summary>
    protected override void OnInitialized() => _text = Note ?? string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "TitleContent", (RenderFragment)(title =>
        {
            title.OpenComponent<MudText>(2);
            title.AddComponentParameter(3, "Typo", Typo.h6);
            title.AddAttribute(4, "ChildContent", (RenderFragment)(text => text.AddContent(5, Reference)));
            title.CloseComponent();
        }));
        builder.AddAttribute(6, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudTextField<string>>(7);
            content.AddComponentParameter(8, "Lines", 5);
            content.AddComponentParameter(9, "Sizing", InputSizing.Auto);
            content.AddComponentParameter(10, "MaxLines", 14);
            content.AddComponentParameter(11, "Variant", Variant.Outlined);
            content.AddComponentParameter(12, "AutoFocus", true);
            content.AddComponentParameter(13, "Placeholder", "Write your note");
            // Immediate makes ValueChanged fire while the user types, so _text and the Save
            // button's disabled state follow every keystroke instead of waiting for the field to
            // lose focus.
            content.AddComponentParameter(14, "Immediate", true);
            content.AddComponentParameter(15, "aria-label", "Note");
            content.AddComponentParameter(16, "Value", _text);
            content.AddComponentParameter(17, "ValueChanged",
                EventCallback.Factory.Create<string>(this, value => _text = value));
            content.CloseComponent();

            // The hint line is rendered only when Hint is not empty.
            if (!string.IsNullOrEmpty(Hint))
            {
                content.OpenComponent<MudText>(18);
                content.AddComponentParameter(19, "Typo", Typo.caption);
                content.AddComponentParameter(20, "Class", "d-block mt-1");
                content.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, Hint)));
                content.CloseComponent();
            }
        }));
        builder.AddAttribute(23, "DialogActions", (RenderFragment)(actions =>
        {
            if (HasNote)
            {
                actions.OpenComponent<MudButton>(24);
                actions.AddComponentParameter(25, "Color", Color.Error);
                actions.AddComponentParameter(26, "OnClick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog!.Close(DialogResult.Ok(string.Empty))));
                actions.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, "Delete")));
                actions.CloseComponent();
            }

            // The spacer takes up the free space so that Cancel and Save sit apart from Delete.
            actions.OpenComponent<MudSpacer>(29);
            actions.CloseComponent();
            actions.AddMarkupContent(30, "\n        ");

            actions.OpenComponent<MudButton>(31);
            actions.AddComponentParameter(32, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog!.Cancel()));
            actions.AddAttribute(33, "ChildContent", (RenderFragment)(text => text.AddContent(34, "Cancel")));
            actions.CloseComponent();
            actions.AddMarkupContent(35, "\n        ");

            actions.OpenComponent<MudButton>(36);
            actions.AddComponentParameter(37, "Color", Color.Primary);
            actions.AddComponentParameter(38, "Variant", Variant.Filled);
            // Save stays disabled while the working text is empty or whitespace, so a saved note
            // is never blank. For example, "  hi " is saved as "hi".
            actions.AddComponentParameter(39, "Disabled", string.IsNullOrWhiteSpace(_text));
            actions.AddComponentParameter(40, "OnClick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => MudDialog!.Close(DialogResult.Ok(_text.Trim()))));
            actions.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, "Save")));
            actions.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
