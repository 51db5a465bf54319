using System;

namespace InputFramework.MultiUserControls.Ink
{
    /// <summary>
    /// Raised by an ink canvas when a device has finished drawing a stroke.
    /// </summary>
    public class StrokeCollectedEventArgs : EventArgs
    {
        public StrokeCollectedEventArgs(Stroke stroke)
        {
            this.Stroke = stroke;
        }

        public Stroke Stroke { get; }
    }
}
