/*
 * Draws a white circle with a grey ring and turns a touch drag into Dragged events. A touch down
 * stores the touch position in the parent's coordinates and captures the device. Each move while
 * the device is still captured raises Dragged with the offset since the last stored position, then
 * stores the new one. The up clears the position and releases capture. All three touch handlers
 * mark the event handled.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Ink.Tools.Select
{
    /// <summary>
    /// The round handle at a selection's corner: dragging it reports the movement (in its
    /// parent's coordinates) so the selection can be scaled.
    /// </summary>
    public class SelectHandle : FrameworkElement
    {
        private Point? _lastPosition;

        public SelectHandle()
        {
            this.Width = this.Height = 24;
        }

        public event EventHandler<Vector> Dragged;

        protected override void OnRender(DrawingContext drawingContext)
        {
            double radius = Math.Min(this.ActualWidth, this.ActualHeight) / 2;
            // The circle is centred at (radius, radius), so at the default 24x24 size the radius
            // is 12; the 2-pixel pen is centred on the edge, so 1 pixel of the ring lies outside
            // the bounds.
            drawingContext.DrawEllipse(Brushes.White, new System.Windows.Media.Pen(Brushes.DimGray, 2), new Point(radius, radius), radius, radius);
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            this._lastPosition = e.GetTouchPoint((IInputElement)this.Parent).Position;
            e.TouchDevice.Capture(this);
            e.Handled = true;
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            if (this._lastPosition != null && e.TouchDevice.Captured == this)
            {
                Point position = e.GetTouchPoint((IInputElement)this.Parent).Position;
                // Positions come from the parent rather than the handle, so the offset stays right
                // while the handle itself moves with the drag; e.g. going from (100,50) to
                // (104,47) reports (4,-3).
                this.Dragged?.Invoke(this, position - this._lastPosition.Value);
                this._lastPosition = position;
            }

            e.Handled = true;
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            this._lastPosition = null;
            e.TouchDevice.Capture(null);
            e.Handled = true;
        }
    }
}
