/*
 * Builds a reader settings panel by hand with a RenderTreeBuilder, with no Razor markup. The root
 * div holds a column with a text card (font and size) and a layout card (reading style, how to
 * move through the text, study notes and where they dock, red letter, pictures), followed by a
 * preview card. Every control reads its current value from LayoutService.Settings and sends
 * changes through a LayoutService setter, so the component keeps no copy of any setting. It
 * subscribes to LayoutService.MajorUpdateOccurred when initialised and unsubscribes when disposed.
 * Each time that event fires, it re-renders so the controls and hints show the service's current
 * values.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.Interfaces.Services;


namespace Synevan.Bible.App.UI.Components.Settings;


/// <summary>
/// Implements IDisposable so that Blazor calls Dispose when the component leaves the page, which is
/// where the event subscription made in OnInitialized is removed.
/// </summary>
public class ReadingSettings : ComponentBase, IDisposable
{
    /// <summary>
    /// Set by Blazor property injection before OnInitialized runs; the default! initialiser only
    /// quiets the nullable warning and is never the value in use.
    /// </summary>
    [Inject] private ILayoutService LayoutService { get; set; } = default!;


    /// <summary>
    /// Recomputed on every read from the service's current ReaderStyle. Any value other than
    /// "reading" or "study", including "lines", null or an unknown string, falls to the default
    /// line-by-line text; for example, "study" yields the verse-block sentence.
    /// </summary>
    private string StyleHint => LayoutService.Settings.ReaderStyle switch
    {
        "reading" => "Runs the text together like ordinary prose.",
        "study" => "Puts each verse in its own block with its number above it.",
        _ => "Keeps the lines of poetry and the paragraphs as the text has them."
    };


    /// <summary>
    /// The sequence numbers are fixed literals that Blazor's diff uses to match frames between
    /// renders, so each must stay tied to its source position and rise through the method. Gaps
    /// between them are harmless, while reusing or renumbering one makes the diff rebuild frames
    /// instead of updating them. Builders inside RenderFragment lambdas number their own frames
    /// independently.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "set-layout set-two");

        // Wrapper with no class, closed just before the preview aside; it makes the text and
        // layout cards together the root's first child and the aside its second.
        builder.OpenElement(3, "div");

        // Text card
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "set-card");

        builder.OpenComponent<MudText>(8);
        builder.AddComponentParameter(9, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(10, "Color", Color.Primary);
        builder.AddComponentParameter(11, "Class", "mb-2");
        // ChildContent is passed as a RenderFragment lambda; the nested builder adds the title
        // text when MudText renders it.
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(title => title.AddContent(13, "Text")));
        builder.CloseComponent();

        // The select is bound by hand: Value comes from Settings.ReaderFont and ValueChanged
        // forwards the chosen key. The shown value changes only after the service holds the new
        // font and this component renders again.
        builder.OpenComponent<MudSelect<string>>(15);
        builder.AddComponentParameter(16, "Label", "Bible text font");
        builder.AddComponentParameter(17, "Variant", Variant.Outlined);
        builder.AddComponentParameter(18, "Margin", Margin.Dense);
        builder.AddComponentParameter(19, "Value", LayoutService.Settings.ReaderFont);
        // Passing this as the receiver makes Blazor re-render this component after the callback
        // runs, so the new setting is read back straight away.
        builder.AddComponentParameter(20, "ValueChanged", EventCallback.Factory.Create<string>(this, k => LayoutService.SetReaderFont(k)));
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(items =>
        {
            // One option per FontChoice in AppFonts.Reader, in that order; each option's value is
            // the font's Key, and that key is what SetReaderFont receives. An empty list gives a
            // select with no options.
            foreach (FontChoice font in AppFonts.Reader)
            {
                items.OpenComponent<MudSelectItem<string>>(22);
                items.AddComponentParameter(23, "Value", font.Key);
                items.AddAttribute(24, "ChildContent", (RenderFragment)(label =>
                {
                    label.OpenElement(25, "span");
                    // Each option label is styled with its own font Stack, so the list shows every
                    // font in its own typeface.
                    label.AddAttribute(26, "style", "font-family:" + font.Stack);
                    label.AddContent(28, font.Label);
                    label.CloseElement();
                }));
                items.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "size-row mt-3");

        builder.OpenComponent<MudText>(33);
        builder.AddComponentParameter(34, "Typo", Typo.body2);
        builder.AddComponentParameter(35, "Class", "size-label");
        builder.AddAttribute(36, "ChildContent", (RenderFragment)(label => label.AddContent(37, "Bible text size")));
        builder.CloseComponent();

        builder.OpenComponent<MudIconButton>(39);
        builder.AddComponentParameter(40, "Icon", Icons.Material.Filled.Remove);
        builder.AddComponentParameter(41, "Size", Size.Small);
        builder.AddComponentParameter(42, "aria-label", "Smaller text");
        // Disabled once the size is at or below MinReaderSize, so a click only ever starts from a
        // size above the minimum. With a minimum of 12 and a size of 13, a click asks for 12 and
        // the next render disables the button.
        builder.AddComponentParameter(43, "Disabled", LayoutService.Settings.ReaderFontSize <= AppFonts.MinReaderSize);
        // The size is read when the click happens, not when the button was rendered, so each click
        // steps one pixel from whatever the service holds at that moment. The Disabled flag is the
        // only limit this component applies.
        builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LayoutService.SetReaderFontSize(LayoutService.Settings.ReaderFontSize - 1)));
        builder.CloseComponent();

        builder.OpenElement(46, "span");
        builder.AddAttribute(47, "class", "size-value");
        builder.AddAttribute(48, "aria-live", "polite");
        // The number and " px" are separate text frames; a size of 18 shows as "18 px". aria-live
        // polite lets screen readers announce each change.
        builder.AddContent(50, LayoutService.Settings.ReaderFontSize);
        builder.AddContent(51, " px");
        builder.CloseElement();

        builder.OpenComponent<MudIconButton>(53);
        builder.AddComponentParameter(54, "Icon", Icons.Material.Filled.Add);
        builder.AddComponentParameter(55, "Size", Size.Small);
        builder.AddComponentParameter(56, "aria-label", "Larger text");
        // Mirrors the smaller button: disabled at or above MaxReaderSize, so with a maximum of 32
        // a size of 31 can still step up once.
        builder.AddComponentParameter(57, "Disabled", LayoutService.Settings.ReaderFontSize >= AppFonts.MaxReaderSize);
        builder.AddComponentParameter(58, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LayoutService.SetReaderFontSize(LayoutService.Settings.ReaderFontSize + 1)));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Layout card
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "set-card");

        builder.OpenComponent<MudText>(63);
        builder.AddComponentParameter(64, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(65, "Color", Color.Primary);
        builder.AddComponentParameter(66, "Class", "mb-2");
        builder.AddAttribute(67, "ChildContent", (RenderFragment)(title => title.AddContent(68, "Layout")));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(70);
        builder.AddComponentParameter(71, "Typo", Typo.body2);
        builder.AddComponentParameter(72, "Class", "mb-1");
        builder.AddAttribute(73, "ChildContent", (RenderFragment)(label => label.AddContent(74, "Reading style")));
        builder.CloseComponent();

        // The three item values "lines", "reading" and "study" are the strings StyleHint matches
        // on. Renaming one here without doing the same there sends that style to the default hint.
        builder.OpenComponent<MudToggleGroup<string>>(76);
        builder.AddComponentParameter(77, "Value", LayoutService.Settings.ReaderStyle);
        builder.AddComponentParameter(78, "ValueChanged", EventCallback.Factory.Create<string>(this, s => LayoutService.SetReaderStyle(s)));
        builder.AddComponentParameter(79, "SelectionMode", SelectionMode.SingleSelection);
        builder.AddComponentParameter(80, "Color", Color.Primary);
        builder.AddComponentParameter(81, "Size", Size.Small);
        builder.AddComponentParameter(82, "aria-label", "Reading style");
        builder.AddAttribute(83, "ChildContent", (RenderFragment)(items =>
        {
            items.OpenComponent<MudToggleItem<string>>(84);
            items.AddComponentParameter(85, "Value", "lines");
            items.AddComponentParameter(86, "Text", "Line by line");
            items.CloseComponent();

            items.OpenComponent<MudToggleItem<string>>(88);
            items.AddComponentParameter(89, "Value", "reading");
            items.AddComponentParameter(90, "Text", "Reading");
            items.CloseComponent();

            items.OpenComponent<MudToggleItem<string>>(92);
            items.AddComponentParameter(93, "Value", "study");
            items.AddComponentParameter(94, "Text", "Study");
            items.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(96);
        builder.AddComponentParameter(97, "Typo", Typo.caption);
        builder.AddComponentParameter(98, "Class", "d-block mb-2");
        // StyleHint is evaluated when the fragment runs during this render, so the hint follows
        // the style shown in the toggle group above.
        builder.AddAttribute(99, "ChildContent", (RenderFragment)(hint => hint.AddContent(100, StyleHint)));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(102);
        builder.AddComponentParameter(103, "Typo", Typo.body2);
        builder.AddComponentParameter(104, "Class", "mb-1");
        builder.AddAttribute(105, "ChildContent", (RenderFragment)(label => label.AddContent(106, "Moving through the text")));
        builder.CloseComponent();

        builder.OpenComponent<MudToggleGroup<string>>(108);
        // The values offered below, "scroll", "chapter" and "paged", are the cases the description
        // switch further down matches on.
        builder.AddComponentParameter(109, "Value", LayoutService.Settings.ReaderMode);
        builder.AddComponentParameter(110, "ValueChanged", EventCallback.Factory.Create<string>(this, m => LayoutService.SetReaderMode(m)));
        builder.AddComponentParameter(111, "SelectionMode", SelectionMode.SingleSelection);
        builder.AddComponentParameter(112, "Color", Color.Primary);
        builder.AddComponentParameter(113, "Size", Size.Small);
        builder.AddComponentParameter(114, "aria-label", "Moving through the text");
        builder.AddAttribute(115, "ChildContent", (RenderFragment)(items =>
        {
            items.OpenComponent<MudToggleItem<string>>(116);
            items.AddComponentParameter(117, "Value", "scroll");
            items.AddComponentParameter(118, "Text", "Scroll");
            items.CloseComponent();

            items.OpenComponent<MudToggleItem<string>>(120);
            items.AddComponentParameter(121, "Value", "chapter");
            items.AddComponentParameter(122, "Text", "Chapter");
            items.CloseComponent();

            items.OpenComponent<MudToggleItem<string>>(124);
            items.AddComponentParameter(125, "Value", "paged");
            items.AddComponentParameter(126, "Text", "Page by page");
            items.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(128);
        builder.AddComponentParameter(129, "Typo", Typo.caption);
        builder.AddComponentParameter(130, "Class", "d-block mb-2");
        builder.AddAttribute(131, "ChildContent", (RenderFragment)(hint =>
        {
            // Chosen from the mode at render time; "scroll", and any value the switch does not
            // list, both get the continuous-scrolling text.
            string description = LayoutService.Settings.ReaderMode switch
            {
                "paged" => "Splits the text into pages that fit the screen, with no scrolling. Swipe, tap the page edges or use the arrow keys to turn a page.",
                "chapter" => "One chapter at a time: scroll through it, then use the arrows or the buttons at its end for the next.",
                _ => "Chapters run on one after another; keep scrolling to read on."
            };
            hint.AddContent(132, description);
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSwitch<bool>>(134);
        // Value and ValueChanged come straight from the service, following the same pattern as the
        // select, so the switch reflects a change only once SetStudyNotes has updated
        // Settings.StudyNotes.
        builder.AddComponentParameter(135, "Value", LayoutService.Settings.StudyNotes);
        builder.AddComponentParameter(136, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => LayoutService.SetStudyNotes(v)));
        builder.AddComponentParameter(137, "Color", Color.Primary);
        builder.AddComponentParameter(138, "Label", "Study notes with a selected verse");
        builder.CloseComponent();

        builder.OpenComponent<MudText>(140);
        builder.AddComponentParameter(141, "Typo", Typo.caption);
        builder.AddComponentParameter(142, "Class", "d-block mb-2");
        builder.AddAttribute(143, "ChildContent", (RenderFragment)(hint => hint.AddContent(144, "Opens the Tyndale notes, the Hebrew or Greek text and cross-references when you select a verse. They are the same in every translation, and you can always open them from the verse bar.")));
        builder.CloseComponent();

        // Groups the dock label, toggle and hint under one class. The group is rendered whether or
        // not the StudyNotes switch is on.
        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "study-dock-setting");

        builder.OpenComponent<MudText>(149);
        builder.AddComponentParameter(150, "Typo", Typo.body2);
        builder.AddComponentParameter(151, "Class", "mb-1");
        builder.AddAttribute(152, "ChildContent", (RenderFragment)(label => label.AddContent(153, "Study notes position")));
        builder.CloseComponent();

        builder.OpenComponent<MudToggleGroup<string>>(155);
        // The stored StudyDock string selects "bottom" or "right"; a value matching neither leaves
        // both items unselected in the group.
        builder.AddComponentParameter(156, "Value", LayoutService.Settings.StudyDock);
        builder.AddComponentParameter(157, "ValueChanged", EventCallback.Factory.Create<string>(this, d => LayoutService.SetStudyDock(d)));
        builder.AddComponentParameter(158, "SelectionMode", SelectionMode.SingleSelection);
        builder.AddComponentParameter(159, "Color", Color.Primary);
        builder.AddComponentParameter(160, "Size", Size.Small);
        builder.AddComponentParameter(161, "aria-label", "Study notes position");
        builder.AddAttribute(162, "ChildContent", (RenderFragment)(items =>
        {
            items.OpenComponent<MudToggleItem<string>>(163);
            items.AddComponentParameter(164, "Value", "bottom");
            items.AddComponentParameter(165, "Text", "Bottom");
            items.CloseComponent();

            items.OpenComponent<MudToggleItem<string>>(167);
            items.AddComponentParameter(168, "Value", "right");
            items.AddComponentParameter(169, "Text", "Right");
            items.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudText>(171);
        builder.AddComponentParameter(172, "Typo", Typo.caption);
        builder.AddComponentParameter(173, "Class", "d-block mb-2");
        builder.AddAttribute(174, "ChildContent", (RenderFragment)(hint => hint.AddContent(175, "Right puts the notes in a pane beside the passage; a narrow window has them at the bottom. You can also switch from the button on the panel.")));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenComponent<MudSwitch<bool>>(177);
        // The same Value and ValueChanged pattern; SetRedLetter receives the switch's new bool.
        builder.AddComponentParameter(178, "Value", LayoutService.Settings.RedLetter);
        builder.AddComponentParameter(179, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => LayoutService.SetRedLetter(v)));
        builder.AddComponentParameter(180, "Color", Color.Primary);
        builder.AddComponentParameter(181, "Label", "Red letter (words of Jesus)");
        builder.CloseComponent();

        builder.OpenComponent<MudText>(183);
        builder.AddComponentParameter(184, "Typo", Typo.caption);
        builder.AddComponentParameter(185, "Class", "d-block mb-2");
        builder.AddAttribute(186, "ChildContent", (RenderFragment)(hint => hint.AddContent(187, "Shown only in translations that mark the words of Jesus.")));
        builder.CloseComponent();

        builder.OpenComponent<MudSwitch<bool>>(189);
        // Bound to ShowImages through SetShowImages, following the same pattern.
        builder.AddComponentParameter(190, "Value", LayoutService.Settings.ShowImages);
        builder.AddComponentParameter(191, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => LayoutService.SetShowImages(v)));
        builder.AddComponentParameter(192, "Color", Color.Primary);
        builder.AddComponentParameter(193, "Label", "Pictures");
        builder.CloseComponent();

        builder.OpenComponent<MudText>(195);
        builder.AddComponentParameter(196, "Typo", Typo.caption);
        builder.AddComponentParameter(197, "Class", "d-block");
        builder.AddAttribute(198, "ChildContent", (RenderFragment)(hint => hint.AddContent(199, "Shows paintings of the books and their scenes in the text. They download as you read and are kept for next time; turned off, none are downloaded.")));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        // Preview
        builder.OpenElement(201, "div");
        builder.AddAttribute(202, "class", "set-aside");

        builder.OpenElement(204, "div");
        builder.AddAttribute(205, "class", "set-card");

        builder.OpenComponent<MudText>(207);
        builder.AddComponentParameter(208, "Typo", Typo.subtitle2);
        builder.AddComponentParameter(209, "Color", Color.Primary);
        builder.AddComponentParameter(210, "Class", "mb-2");
        builder.AddAttribute(211, "ChildContent", (RenderFragment)(title => title.AddContent(212, "Preview")));
        builder.CloseComponent();

        // Added as one raw markup frame instead of separate elements. Its text holds no setting
        // values, so nothing in it is rebuilt when a setting changes.
        builder.AddMarkupContent(214, "<div class=\"reader-preview\" aria-label=\"Bible text preview\"><sup>16</sup> For God so loved the world, that he gave his only begotten Son, that whosoever believeth in him should not perish, but have everlasting life. <span class=\"reader-preview-ref\">John 3:16 (KJV)</span></div>");

        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }


    protected override void OnInitialized()
    {
        // Subscribing here, after injection, means the handler only runs while this component is
        // on the page. The matching removal in Dispose stops the service from holding on to the
        // component and from triggering renders after it is gone.
        LayoutService.MajorUpdateOccurred += OnLayoutChanged;
    }


    public void Dispose()
    {
        // Must remove the same handler that was added; without this, the service would keep a
        // reference to a component that is no longer rendered.
        LayoutService.MajorUpdateOccurred -= OnLayoutChanged;
    }


    private void OnLayoutChanged(object? sender, MajorUpdateEventArgs e)
    {
        // The event may be raised outside this component's own event handling or on another
        // thread. InvokeAsync runs StateHasChanged on the renderer's dispatcher, where calling it
        // is allowed.
        InvokeAsync(StateHasChanged);
    }
}
