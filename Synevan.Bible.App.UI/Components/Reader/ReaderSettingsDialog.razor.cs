/*
 * Code-behind for a MudBlazor dialog that re-renders whenever the layout service reports a major
 * update, and can close itself to open the settings page.
 */
using Microsoft.AspNetCore.Components;
using Synevan.Bible.Common.Settings;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.App.UI.Components.Reader;

public partial class ReaderSettingsDialog : IDisposable
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ILayoutService LayoutService { get; set; } = null!;

    [CascadingParameter] private MudBlazor.IMudDialogInstance MudDialog { get; set; } = null!;

    protected override void OnInitialized()
        => LayoutService.MajorUpdateOccurred += OnLayoutChanged;

    /// <summary>
    /// Unsubscribes so the layout service stops calling back into a disposed dialog.
    /// </summary>
    public void Dispose()
        => LayoutService.MajorUpdateOccurred -= OnLayoutChanged;

    private void OnLayoutChanged(object? sender, MajorUpdateEventArgs e)
        => InvokeAsync(StateHasChanged);

    private void AllSettings()
    {
        MudDialog.Close();
        Navigation.NavigateTo("settings");
    }
}
