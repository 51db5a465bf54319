using System;
using System.Windows;
using InputFramework.WPFDevices;
using Pinboard.Input.ReactiveGestures;

namespace Pinboard.View
{
    /// <summary>
    /// Moves and scales a selection or group through the convex hull around it.
    /// </summary>
    public interface IConvexHullBehavior : IDisposable
    {
        event StartingDelegate Starting;

        event ScaleSelectionDelegate ScaleSelection;

        event TranslateSelectionDelegate TranslateSelection;

        event Action<InteractingUser, Point?> Completed;

        /// <summary>
        /// Asked before a gesture starts; false keeps the hull still (e.g. on a read-only wall).
        /// </summary>
        Func<bool> IsEnabled { get; set; }

        void AttachChild(UIElement childElement);

        void DetachChild(UIElement childElement);

        void InjectDownAfterDuplicate(WPFTouchPointDevice device);
    }
}
