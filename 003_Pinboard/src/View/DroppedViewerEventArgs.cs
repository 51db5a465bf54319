using System;
using InputFramework.WPFDevices;

namespace Pinboard.View
{
    /// <summary>
    /// The viewer dragged over or dropped on a target, and the device that drags it.
    /// </summary>
    public class DroppedViewerEventArgs : EventArgs
    {
        public MetaViewer MetaViewer { get; set; }

        public WPFTouchPointDevice Device { get; set; }
    }
}
