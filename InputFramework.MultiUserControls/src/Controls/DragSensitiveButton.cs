using System.Windows;
using System.Windows.Input;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A button that is not clicked when the contact that pressed it is dragged away: once the
    /// touch or mouse moves further than the system's drag distance, the press is released
    /// without a click, so a drag that starts on the button can be taken over by its container.
    /// </summary>
    public class DragSensitiveButton : System.Windows.Controls.Button
    {
        private Point? _pressPosition;

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            this._pressPosition = e.GetTouchPoint(this).Position;
            base.OnPreviewTouchDown(e);
        }

        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            base.OnPreviewTouchMove(e);
            if (this.IsDraggedAway(e.GetTouchPoint(this).Position))
            {
                e.TouchDevice.Capture(null);
                this.ReleaseMouseCapture();
                this.IsPressed = false;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            this._pressPosition = e.GetPosition(this);
            base.OnPreviewMouseLeftButtonDown(e);
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed && this.IsDraggedAway(e.GetPosition(this)))
            {
                this.ReleaseMouseCapture();
                this.IsPressed = false;
            }
        }

        private bool IsDraggedAway(Point position)
        {
            if (this._pressPosition == null)
            {
                return false;
            }

            Vector moved = position - this._pressPosition.Value;
            if (System.Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance ||
                System.Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                this._pressPosition = null;
                return true;
            }

            return false;
        }
    }
}
