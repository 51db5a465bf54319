using System;

namespace Paper.View
{
    /// <summary>
    /// A panel of the main window that NavigationHelper shows and hides: page overview, group
    /// overview, temporary group, single page and filter.
    /// </summary>
    public interface IItemPanel
    {
        /// <summary>
        /// Set by NavigationHelper while the panel is the one the user works in.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// WPF's visibility of the panel.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Raised once each time the panel has switched to its Visible state.
        /// </summary>
        event EventHandler SwitchedToVisibleState;
    }
}
