/*
 * Main application layout that wraps each page in theme, popover, dialog and snackbar providers,
 * passes itself and a MenuState down as cascading values, and hides or shows the collapsible bars
 * as the content scrolls. After the first render it connects the script side: an update-available
 * callback, the user's dark-mode and appearance preferences, and a scroll listener whose events
 * reach OnScroll. OnScroll compares each scroll position with the previous one and sets the
 * Visible flag of collapsible MenuState entries; the header, footer and shell class strings read
 * those flags back on the next render. A kept Bible reader can be shown or hidden beside the page
 * body through ShowReader and HideReader without being rebuilt. Disposal unsubscribes from the
 * layout service, navigation and scroll listener, and releases the script reference and theme
 * provider.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

using MudBlazor;

using Synevan.Bible.App.UI.Components.DevTools;
using Synevan.Bible.App.UI.Pages.Bible;
using Synevan.Bible.App.UI.Shared.AppBars;
using Synevan.Bible.DataObjects.Events;
using Synevan.Bible.DataObjects.Menus;
using Synevan.Bible.DataObjects.Models.Layouts;
using Synevan.Bible.DataObjects.Models.Notifications;
using Synevan.Bible.Interfaces.Services;

namespace Synevan.Bible.App.UI.Shared.Layouts;

public class MainLayout : LayoutComponentBase, IAsyncDisposable
{
    // A page must be able to scroll at least this far before its bars may hide.
    private const int MinScrollRangeToHide = 160;
    // Scroll movements smaller than this are ignored.
    private const double ScrollJitter = 4d;
    /// <summary>
    /// Added as a bare attribute to every element this class builds by hand, alongside its class
    /// attribute.
    /// </summary>
    private const string CssScope = "b-6dkrxio8k6";

    // After a bar is toggled, scroll events only track the position for this long.
    private static readonly TimeSpan ToggleSettleTime = TimeSpan.FromMilliseconds(400);
    // How long the script's answer to "has the user scrolled" is trusted.
    private static readonly TimeSpan UserScrollAnswerLife = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Created on first render from ScrollSelector; null until then, so disposal checks it.
    /// </summary>
    private IScrollListener _scrollListener;
    /// <summary>
    /// Reference handed to the script so it can call OnUpdateAvailable; created on first render and
    /// disposed with the layout.
    /// </summary>
    private DotNetObjectReference<MainLayout> _self;
    private MudThemeProvider _mudThemeProvider;
    /// <summary>
    /// Scroll position from the previous event, in pixels; each new event's delta is measured
    /// against it.
    /// </summary>
    private double _lastScroll;
    private bool _userScrolled;
    /// <summary>
    /// True while a hasUserScrolled call is pending, so at most one such call is in flight.
    /// </summary>
    private bool _checkingUserScroll;
    /// <summary>
    /// True when the current address is the app root; it switches the header and shell classes.
    /// </summary>
    private bool _isHome;
    /// <summary>
    /// Once set, stays true, so the reader stays in the render tree from then on even while hidden.
    /// </summary>
    private bool _readerCreated;
    private bool _readerActive;
    private ReaderLink _readerLink;

    protected string ScrollSelector { get; set; } = "#contentScroll";
    protected EventCallback<ScrollEventArgs> OnScrollEvent { get; set; }
    private MenuState State { get; set; } = new();

    /// <summary>
    /// Null parts add nothing: a hidden top bar on a non-root page gives "app-header is-hidden
    /// phone-hidden", a visible one on the root gives "app-header".
    /// </summary>
    private string HeaderClass =>
        "app-header" + (IsHidden("AppTopBar") ? " is-hidden" : null) + (_isHome ? null : " phone-hidden");

    private string FooterClass => IsHidden("AppBottomBar") ? "app-footer is-hidden" : "app-footer";

    /// <summary>
    /// Keyed on the bottom bar only, so hiding the top bar alone leaves the shell class unchanged.
    /// </summary>
    private string ShellClass =>
        "app-shell" + (IsHidden("AppBottomBar") ? " chrome-hidden" : null) + (_isHome ? " is-home" : null);

    [Inject]
    private ILayoutService LayoutService { get; set; }
    [Inject]
    private IPlatformService PlatformService { get; set; }
    [Inject]
    private INotificationService NotificationService { get; set; }
    [Inject]
    private NavigationManager NavigationManager { get; set; }
    [Inject]
    private IScrollListenerFactory ScrollListenerFactory { get; set; }
    [Inject]
    private IJSRuntime JsRuntime { get; set; }
    [Inject]
    private ILogger<MainLayout> Logger { get; set; }

    private DateTime _lastToggle = DateTime.MinValue;
    private DateTime _userScrolledAt = DateTime.MinValue;

    /// <summary>
    /// Called from the script; it queues a notification that stays until the user acts, with no
    /// close icon, and whose Reload action calls the script's applyUpdate.
    /// </summary>
    [JSInvokable("OnUpdateAvailable")]
    public Task OnUpdateAvailable()
    {
        var notification = Notification.Info("A new version of the app is ready.");
        notification.ActionText = "Reload";
        notification.ActionColour = Color.Tertiary;
        notification.RequiresInteraction = true;
        notification.ShowCloseIcon = false;
        notification.ActionOnClick = async snackbar =>
        {
            await JsRuntime.InvokeVoidAsync("applyUpdate");
        };
        NotificationService.Add(notification);
        return Task.CompletedTask;
    }

    public async ValueTask DisposeAsync()
    {
        // Runs the releasing work first, then stops any finalizer, following the usual async
        // dispose pattern.
        await DisposeAsyncCore().ConfigureAwait(false);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Shows the kept reader with the given link.
    /// </summary>
    public void ShowReader(ReaderLink link)
    {
        // Showing the link that is already active does nothing, so repeated calls cause no extra
        // render.
        if (_readerActive && link == _readerLink)
        {
            return;
        }
        _readerCreated = true;
        _readerActive = true;
        _readerLink = link;
        // Marshals the re-render through InvokeAsync, so this may be called from outside the
        // renderer's context; the task is not awaited.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Hides the reader. It stays in the tree, hidden, so showing it again
    /// does not rebuild it.
    /// </summary>
    public void HideReader()
    {
        // Hiding an already hidden reader is a no-op.
        if (!_readerActive)
        {
            return;
        }
        _readerActive = false;
        InvokeAsync(StateHasChanged);
    }

    protected override async Task OnInitializedAsync()
    {
        // Set the default theme from settings before the WASM renders.
        LayoutService.SetBaseTheme(global::Synevan.Bible.Common.Settings.ThemeProvider.Current);
        LayoutService.MajorUpdateOccurred += LayoutServiceOnMajorUpdateOccured;
        // Changes reported by the MenuState re-render the layout whatever entry name they carry.
        State.OnStateHasChanged = OnStateHasChanged;
        NavigationManager.LocationChanged += OnLocationChanged;
        // Sets the starting root flag, since LocationChanged only reports later navigations.
        _isHome = IsHomeAddress(NavigationManager.Uri);
        await base.OnInitializedAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        await base.OnAfterRenderAsync(firstRender);
        if (firstRender)
        {
            // Order matters: the script reference must exist before preferences and the scroll
            // listener are set up; a JSException here is only logged, so the rest of the setup
            // still runs.
            await RegisterForUpdateAvailableNotification();
            await ApplyUserPreferences();
            // This to trigger the theme change once the JS scripts have fully loaded
            StateHasChanged();

            // Attaches scroll for hide. Null (not "") when no selector is supplied.
            var selector = !string.IsNullOrWhiteSpace(ScrollSelector) ? ScrollSelector : null;
            // A whitespace or empty ScrollSelector yields null rather than "", and the factory
            // receives that null.
            _scrollListener = ScrollListenerFactory.Create(selector);
            _scrollListener.OnScroll += ScrollListener_OnScroll;
        }
    }

    protected virtual async ValueTask DisposeAsyncCore()
    {
        // Null checks let disposal run even if injection or the first render never completed.
        if (LayoutService is not null)
        {
            LayoutService.MajorUpdateOccurred -= LayoutServiceOnMajorUpdateOccured;
        }
        if (NavigationManager is not null)
        {
            NavigationManager.LocationChanged -= OnLocationChanged;
        }
        _self?.Dispose();
        if (_mudThemeProvider is not null)
        {
            await _mudThemeProvider.DisposeAsync().ConfigureAwait(false);
        }
        _mudThemeProvider = null;
        if (_scrollListener is not null)
        {
            _scrollListener.OnScroll -= ScrollListener_OnScroll;
            await _scrollListener.DisposeAsync();
        }
    }

    /// <summary>
    /// A script without registerForUpdateAvailableNotification raises a JSException, which is
    /// logged at information level and otherwise ignored.
    /// </summary>
    private async Task RegisterForUpdateAvailableNotification()
    {
        _self = DotNetObjectReference.Create(this);
        try
        {
            await JsRuntime.InvokeVoidAsync("registerForUpdateAvailableNotification", _self, "OnUpdateAvailable");
        }
        catch (JSException e)
        {
            Logger.LogInformation("Update notification not available: {Message}", e.Message);
        }
    }

    private async Task ApplyUserPreferences()
    {
        // The browser's dark preference is read first so the layout service can merge it with
        // stored settings before the theme and appearance are pushed.
        var prefersDarkMode = await JsRuntime.InvokeAsync<bool>("systemPrefersDark");
        await LayoutService.ApplyUserPreferences(prefersDarkMode);
        OnChangeSyncFusionTheme(LayoutService.Settings.IsDarkMode);
        ApplyAppearance();
    }

    private void OnChangeSyncFusionTheme(bool isDark)
    {
        // Fire-and-forget: the call is not awaited and its result is discarded.
        _ = JsRuntime.InvokeAsync<object>("setTheme", "material", isDark);
    }

    /// <summary>
    /// Only the IsDarkMode and Appearance properties push anything to the script, but every major
    /// update re-renders the layout.
    /// </summary>
    private void LayoutServiceOnMajorUpdateOccured(object sender, MajorUpdateEventArgs e)
    {
        if (e.PropertyName == nameof(LayoutSetting.IsDarkMode))
        {
            OnChangeSyncFusionTheme(LayoutService.Settings.IsDarkMode);
        }
        if (e.PropertyName == nameof(LayoutSetting.Appearance))
        {
            ApplyAppearance();
        }
        StateHasChanged();
    }

    /// <summary>
    /// Pushes the stored appearance to the page's script in one argument:
    /// the accents, the two font stacks and the reader's size.
    /// </summary>
    private void ApplyAppearance()
    {
        var settings = LayoutService.Settings;
        // The anonymous object takes its property names from the settings members, so the script
        // receives them under those names.
        _ = JsRuntime.InvokeVoidAsync("applyAppearance", new
        {
            settings.AccentLight, settings.AccentDark, settings.AccentContrast,
            settings.AccentDeepLight, settings.AccentDeepDark,
            settings.UiFontStack, settings.ReaderFontStack, settings.ReaderFontSize
        });
    }

    private void ScrollListener_OnScroll(object sender, ScrollEventArgs e)
    {
        // While a ScrollToTop press is animating the page, the bars stay put.
        if (!State.ScrollToTop)
        {
            // When ScrollToTop is set, the MudScrollToTop component built in BuildShell passes its
            // events straight to OnScroll instead.
            OnScroll(e);
        }
    }

    private void OnScroll(ScrollEventArgs e)
    {
        if (State is null)
        {
            return;
        }

        if (!State.ScrollToTop)
        {
            // Listeners get the raw event before any bar logic runs; the returned task is not
            // awaited.
            OnScrollEvent.InvokeAsync(e);
        }

        // Only entries marked CanCollapse take part; with none, the method stops here without
        // touching _lastScroll.
        var visibilityNames = State?.States.Values.Where(x => x.CanCollapse).Select(s => s.Title);
        if (visibilityNames?.Any() != true)
        {
            return;
        }

        var stateChanged = false;

        var isDocumentNode = e.NodeName == "#document";
        // For the document the position comes from the first child's offset: a rectangle top of
        // -250 gives scrollTop 250.
        var scrollTop = isDocumentNode
            ? e.FirstChildBoundingClientRect.Top * -1
            : e.ScrollTop;

        // While a toggle is still settling, only track the position.
        if (DateTime.UtcNow - _lastToggle < ToggleSettleTime)
        {
            // Within 400 ms of the last toggle the position is tracked but the bars are left
            // alone, so the next real movement is measured from an up-to-date value.
            _lastScroll = scrollTop;
            return;
        }

        // An element must be able to scroll at least 160 pixels: ScrollHeight 1000 with
        // ClientHeight 900 gives 100, so bars never hide there; the document itself is always
        // allowed.
        var hideAllowed = isDocumentNode || e.ScrollHeight - e.ClientHeight >= MinScrollRangeToHide;
        foreach (var visibilityName in visibilityNames)
        {
            if (State.States.TryGetValue(visibilityName, out var item))
            {
                var wasVisible = item.Visible;
                var delta = scrollTop - _lastScroll;
                // With _lastScroll at 100, scrollTop 103 gives delta 3 and nothing changes; 90
                // gives -10 and the bar shows; 110 gives 10 and a visible bar hides if hiding is
                // allowed and the user has scrolled. Reaching the top always shows it.
                if (scrollTop <= 0 || delta < -ScrollJitter)
                {
                    item.Visible = true;
                }
                else if (item.Visible && delta > ScrollJitter && hideAllowed && UserHasScrolled())
                {
                    item.Visible = false;
                }
                if (wasVisible != item.Visible)
                {
                    stateChanged = true;
                }
            }
        }
        // Updated once after the loop, so every bar in the same event uses the same delta.
        _lastScroll = scrollTop;
        if (stateChanged)
        {
            // A toggle starts the settle window checked above.
            _lastToggle = DateTime.UtcNow;
            this.StateHasChanged();
        }
    }

    /// <summary>Whether the user has scrolled the page, as last answered by the script.</summary>
    private bool UserHasScrolled()
    {
        if (!_checkingUserScroll)
        {
            // Starts a fresh script query without waiting, so this call returns the previous
            // answer and a new answer only helps later events.
            _ = CheckUserScrolledAsync();
        }
        // An answer counts only for 250 ms after it arrived; an older or never-received answer
        // means not scrolled.
        return _userScrolled && DateTime.UtcNow - _userScrolledAt < UserScrollAnswerLife;
    }

    private async Task CheckUserScrolledAsync()
    {
        _checkingUserScroll = true;
        try
        {
            _userScrolled = await JsRuntime.InvokeAsync<bool>("hasUserScrolled");
        }
        catch (JSException)
        {
            // If the script cannot answer, the user is treated as having scrolled, so hiding is
            // not blocked.
            _userScrolled = true;
        }
        finally
        {
            // Stamped in finally, so the answer's age is set whether the call succeeded or threw.
            _userScrolledAt = DateTime.UtcNow;
            _checkingUserScroll = false;
        }
    }

    private void OnLocationChanged(object sender, LocationChangedEventArgs e)
    {
        // Navigation forgets the last answer and resets the script's own flag, so bars cannot hide
        // on the new page until a fresh answer says the user scrolled.
        _userScrolled = false;
        _userScrolledAt = DateTime.MinValue;
        _ = JsRuntime.InvokeVoidAsync("resetUserScroll").AsTask();
        var isHome = IsHomeAddress(e.Location);
        if (isHome != _isHome)
        {
            _isHome = isHome;
            this.StateHasChanged();
        }
    }

    /// <summary>Whether the address is the app's root.</summary>
    private bool IsHomeAddress(string uri)
    {
        // Query and fragment are cut off first: a base-relative "?x=1" or "#top" becomes "" and
        // counts as the root, while "read#v" becomes "read".
        var path = NavigationManager.ToBaseRelativePath(uri).Split('?', '#')[0];
        return path.Length == 0;
    }

    /// <summary>Whether a bar is currently hidden.</summary>
    private bool IsHidden(string barName)
    {
        return State.States.TryGetValue(barName, out var item) && !item.Visible;
    }

    private void OnStateHasChanged(string name)
    {
        this.StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site, as the render tree diff expects; the theme
        // provider is captured for disposal.
        builder.OpenComponent<MudThemeProvider>(0);
        builder.AddComponentParameter(1, "Theme", LayoutService.CurrentTheme);
        builder.AddComponentParameter(2, "IsDarkMode", LayoutService.Settings.IsDarkMode);
        builder.AddComponentParameter(3, "IsDarkModeChanged",
            EventCallback.Factory.Create<bool>(this, LayoutService.Settings.SetDarkMode));
        builder.AddComponentReferenceCapture(4, value => _mudThemeProvider = (MudThemeProvider)value);
        builder.CloseComponent();

        builder.OpenComponent<MudPopoverProvider>(5);
        builder.CloseComponent();

        builder.OpenComponent<MudDialogProvider>(6);
        builder.AddComponentParameter(7, "FullWidth", true);
        builder.AddComponentParameter(8, "MaxWidth", MaxWidth.ExtraExtraLarge);
        builder.CloseComponent();

        builder.OpenComponent<MudSnackbarProvider>(9);
        builder.CloseComponent();

        // Descendants can receive this layout as a cascading value of type MainLayout.
        builder.OpenComponent<CascadingValue<MainLayout>>(10);
        builder.AddComponentParameter(11, "Value", this);
        builder.AddComponentParameter(12, "ChildContent", (RenderFragment)BuildRoot);
        builder.CloseComponent();
    }

    private void BuildRoot(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-root");
        builder.AddAttribute(2, CssScope);
        builder.OpenComponent<MudLayout>(3);
        builder.AddComponentParameter(4, "Class", ShellClass);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildMenuState);
        builder.CloseComponent();
        builder.CloseElement();

        // Rendered outside the app-root element, after it.
        builder.OpenComponent<ViewportSwitcher>(6);
        builder.CloseComponent();
    }

    private void BuildMenuState(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<MenuState>>(0);
        // Cascaded under the name "State", so receivers must ask for that name.
        builder.AddComponentParameter(1, "Name", "State");
        builder.AddComponentParameter(2, "Value", State);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildShell);
        builder.CloseComponent();
    }

    private void BuildShell(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", HeaderClass);
        builder.AddAttribute(2, CssScope);
        builder.OpenComponent<TopBar>(3);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MudMainContent>(4);
        builder.AddComponentParameter(5, "Class", "app-content");
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildMainContent);
        builder.CloseComponent();

        builder.OpenElement(7, "footer");
        builder.AddAttribute(8, "class", FooterClass);
        builder.AddAttribute(9, CssScope);
        builder.OpenComponent<BottomAppBar>(10);
        builder.CloseComponent();
        builder.CloseElement();

        // While rendered, its scroll events go directly to OnScroll; its selector is fixed to
        // "#contentScroll" rather than taken from ScrollSelector.
        if (State.ScrollToTop)
        {
            builder.OpenComponent<MudScrollToTop>(11);
            builder.AddComponentParameter(12, "TopOffset", 200);
            builder.AddComponentParameter(13, "ScrollBehavior", ScrollBehavior.Smooth);
            builder.AddComponentParameter(14, "Class", "app-scroll-top");
            builder.AddComponentParameter(15, "Style", "z-index:var(--mud-zindex-appbar)");
            builder.AddComponentParameter(16, "OnScroll",
                EventCallback.Factory.Create<ScrollEventArgs>(this, OnScroll));
            builder.AddComponentParameter(17, "Selector", "#contentScroll");
            builder.AddComponentParameter(18, "ChildContent", (RenderFragment)BuildScrollToTopButton);
            builder.CloseComponent();
        }
    }

    private void BuildMainContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "main");
        // This id matches the default ScrollSelector and the scroll-to-top selector.
        builder.AddAttribute(1, "id", "contentScroll");
        builder.AddAttribute(2, "class", "content-scroll");
        builder.AddAttribute(3, CssScope);
        builder.OpenComponent<MudContainer>(4);
        builder.AddComponentParameter(5, "MaxWidth", MaxWidth.Large);
        builder.AddComponentParameter(6, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.AddContent(0, Body);
        // The page body always comes first; the reader follows once created, toggled through the
        // hidden attribute and the Active parameter rather than being removed.
        if (_readerCreated)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "reader-kept");
            builder.AddAttribute(3, "hidden", !_readerActive);
            builder.AddAttribute(4, CssScope);
            builder.OpenComponent<BiblePage>(5);
            builder.AddComponentParameter(6, "Active", _readerActive);
            builder.AddComponentParameter(7, "Link", _readerLink);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    private void BuildScrollToTopButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudFab>(0);
        builder.AddComponentParameter(1, "Color", Color.Primary);
        builder.AddComponentParameter(2, "StartIcon",
            Icons.Material.Filled.ArrowCircleUp);
        builder.AddComponentParameter(3, "aria-label", "Back to the top");
        builder.CloseComponent();
    }
}
