/*
 * Describes one lasso selection change: UIElementLassoHitTester raises the handler with the
 * elements that just entered the lasso and those that just left it, and only when at least one of
 * the two lists is non-empty.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Pinboard.View.Selections
{
    public delegate void UIElementLassoSelectionChangedEventHandler(object sender, UIElementLassoSelectionChangedEventArgs args);

    /// <summary>
    /// The elements a lasso newly holds and the ones it no longer holds.
    /// </summary>
    public class UIElementLassoSelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Both sequences are stored as given, with no copy or null check.
        /// </summary>
        public UIElementLassoSelectionChangedEventArgs(IEnumerable<UIElement> selectedUIElements, IEnumerable<UIElement> deselectedUIElements)
        {
            SelectedUIElements = selectedUIElements;
            DeselectedUIElements = deselectedUIElements;
        }

        public IEnumerable<UIElement> SelectedUIElements { get; }

        public IEnumerable<UIElement> DeselectedUIElements { get; }
    }
}
