using System.Windows;
using System.Windows.Input;
using InputFramework.MultiUserControls.Controls;

namespace InputFramework.MultiUserControls.Ink.Tools
{
    /// <summary>
    /// A tool of one ink input device: gets the device's down, moves and up on an ink canvas.
    /// </summary>
    public abstract class ToolBase
    {
        protected ToolBase(InkInputDevice device)
        {
            this.Device = device;
        }

        public InkInputDevice Device { get; }

        /// <summary>
        /// Undoes what the tool is doing right now (an unfinished stroke, a selection).
        /// </summary>
        public abstract void CancelAction();

        protected internal abstract void OnDown(InkCanvas canvas, TouchEventArgs e);

        protected internal abstract void OnMove(InkCanvas canvas, TouchEventArgs e);

        protected internal abstract void OnUp(InkCanvas canvas, TouchEventArgs e);

        /// <summary>
        /// The event's position in the canvas's inner coordinates (the strokes' space).
        /// </summary>
        protected static Point GetInnerPosition(InkCanvas canvas, TouchEventArgs e)
        {
            return canvas.GetInnerCanvasPosition(e.GetTouchPoint(canvas).Position, canvas);
        }
    }
}
