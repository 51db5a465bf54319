/*
 * Subscribes to the root's preview mouse events in the constructor and unsubscribes them in
 * Dispose. A pan starts on a qualifying button down, which stores the pointer position and
 * captures the mouse. Each move then pans by the distance from the last stored position, and the
 * up clears the position and releases capture. The stored position also serves as the flag for a
 * pan in progress. Wheel zoom, starting a pan and each pan step are skipped while
 * ViewManipulation.CanManipulate returns false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using InputFramework.MultiUserControls.Ink;

namespace InputFramework.MultiUserControls.Input.PageManagerManipulation
{
    /// <summary>
    /// Mouse navigation of a page manager's view: the wheel zooms around the pointer, a drag with
    /// the right or middle button pans, and so does a left drag while AlsoEnableWhen returns true
    /// (e.g. a read-only document, where the left button does not draw).
    /// </summary>
    public class MouseBehavior<T> : IDisposable
        where T : IPageManager
    {
        private const double WheelZoomStep = 1.1;

        private readonly T _pageManager;
        private readonly UIElement _root;
        private Point? _lastPosition;

        public MouseBehavior(T pageManager, InkInputManager inkInputManager)
        {
            this._pageManager = pageManager;
            this._root = pageManager.ManipulationRoot;

            this._root.PreviewMouseWheel += this.OnPreviewMouseWheel;
            this._root.PreviewMouseDown += this.OnPreviewMouseDown;
            this._root.PreviewMouseMove += this.OnPreviewMouseMove;
            this._root.PreviewMouseUp += this.OnPreviewMouseUp;
        }

        /// <summary>
        /// When it returns true, the left button pans as well.
        /// </summary>
        public Func<bool> AlsoEnableWhen { get; set; }

        public void Dispose()
        {
            this._root.PreviewMouseWheel -= this.OnPreviewMouseWheel;
            this._root.PreviewMouseDown -= this.OnPreviewMouseDown;
            this._root.PreviewMouseMove -= this.OnPreviewMouseMove;
            this._root.PreviewMouseUp -= this.OnPreviewMouseUp;
        }

        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!ViewManipulation.CanManipulate(this._pageManager))
            {
                return;
            }

            // A wheel notch reports 120, so each notch scales by 1.1: a Delta of 120 gives 1.1,
            // -120 gives about 0.909 and 240 gives 1.21. The zoom is centred on the pointer's
            // position in the root.
            double factor = Math.Pow(WheelZoomStep, e.Delta / 120.0);
            ViewManipulation.Zoom(this._pageManager, factor, e.GetPosition(this._root));
            e.Handled = true;
        }

        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the button that changed is tested; with AlsoEnableWhen unset, or returning
            // false, a left down is not handled here and is left to other handlers.
            bool pans = e.ChangedButton == MouseButton.Right || e.ChangedButton == MouseButton.Middle
                || (e.ChangedButton == MouseButton.Left && this.AlsoEnableWhen?.Invoke() == true);
            if (!pans || !ViewManipulation.CanManipulate(this._pageManager))
            {
                return;
            }

            this._lastPosition = e.GetPosition(this._root);
            // Capture keeps the moves and the up arriving here even when the pointer leaves the
            // root during the drag.
            this._root.CaptureMouse();
            e.Handled = true;
        }

        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (this._lastPosition == null)
            {
                return;
            }

            Point position = e.GetPosition(this._root);
            if (ViewManipulation.CanManipulate(this._pageManager))
            {
                ViewManipulation.Pan(this._pageManager, position - this._lastPosition.Value);
            }

            // The position advances even while manipulation is blocked, so the view does not jump
            // by the distance covered in the meantime once manipulation is allowed again.
            this._lastPosition = position;
            e.Handled = true;
        }

        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this._lastPosition == null)
            {
                return;
            }

            this._lastPosition = null;
            this._root.ReleaseMouseCapture();
            e.Handled = true;
        }
    }
}
