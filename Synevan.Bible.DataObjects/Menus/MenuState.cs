using System;
using System.Collections.Generic;

namespace Synevan.Bible.DataObjects.Menus
{
    /// <summary>
    /// Represents the state of the main menu.
    /// </summary>
    public class MenuState
    {
        /// <summary>
        /// Backing field so the setter can raise OnStateHasChanged on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        private bool _scrollToTop;

        /// <summary>
        /// The constructor adds the AppBar item before any handler is assigned, so that item
        /// forwards to whichever OnStateHasChanged the menu holds when it changes.
        /// </summary>
        public MenuState()
        {
            // Add a default state for the AppBar menu item to ensure it's always visible by default.
            States.Add("AppBar", new MenuStateItem()
            {
                Title = "AppBar",
                CanCollapse = false,
                Visible = true,
                OnStateHasChanged = name => OnStateHasChanged?.Invoke(name)
            });
        }

        public IDictionary<string, MenuStateItem> States { get; } = new Dictionary<string, MenuStateItem>();
        /// <summary>
        /// Whether to scroll to the top of the page when the menu is opened or closed.
        /// </summary>
        public bool ScrollToTop
        {
            get => _scrollToTop;
            set
            {
                _scrollToTop = value;
                OnStateHasChanged?.Invoke(nameof(ScrollToTop));
            }
        }

        /// <summary>
        /// Event that is invoked when a property in this class or any of its state items changes, allowing for observers to react to state changes.
        /// </summary>
        public Action<string>? OnStateHasChanged { get; set; }

        /// <summary>
        /// A null states leaves the current items alone, while an empty sequence clears them all,
        /// including AppBar.
        /// </summary>
        public void Update(bool scrollToTop, IEnumerable<MenuStateItem>? states)
        {
            // Assigning through the property raises ScrollToTop before the items are replaced.
            ScrollToTop = scrollToTop;
            if (states is not null)
            {
                States.Clear();
                foreach (MenuStateItem item in states)
                {
                    // Each incoming item is rewired to this state's handler, so its changes reach
                    // the same observers as the menu's own.
                    item.OnStateHasChanged = OnStateHasChanged;
                    // The indexer means a duplicate Title replaces the earlier item rather than
                    // throwing, so the last one wins.
                    States[item.Title] = item;
                }
            }
        }

    }

    /// <summary>
    /// One named entry in the menu state; every property change is reported by name through
    /// OnStateHasChanged.
    /// </summary>
    public class MenuStateItem
    {
        /// <summary>
        /// Items start visible unless told otherwise.
        /// </summary>
        private bool _visible = true;
        private bool _collapse;

        /// <summary>
        /// Must be unique amongst all items in the menu state, mainly used for updating existing state items.
        /// </summary>
        public required string Title { get; init; }
        /// <summary>
        /// Whether the menu item is visible or not.  Controls the display of the menu item.
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set
            {
                _visible = value;
                OnStateHasChanged?.Invoke(nameof(Visible));
            }
        }
        /// <summary>
        /// Whether the menu item should collapse when the menu is collapsed.
        /// </summary>
        public bool CanCollapse
        {
            get => _collapse;
            set
            {
                _collapse = value;
                OnStateHasChanged?.Invoke(nameof(CanCollapse));
            }
        }
        public Action<string>? OnStateHasChanged { get; set; }

        /// <summary>
        /// Raises two notifications, CanCollapse first and then Visible, even if neither value
        /// changes.
        /// </summary>
        public void UpdateState(bool canCollapse, bool isVisible)
        {
            CanCollapse = canCollapse;
            Visible = isVisible;
        }
    }
}
