using InputFramework.WPFDevices;

namespace Pinboard.View
{
    public delegate void ViewerOverEvent(object sender, DroppedViewerEventArgs e);

    public delegate void ViewerOffEvent(object sender, DroppedViewerEventArgs e);

    public delegate void ViewerDroppedEvent(object sender, DroppedViewerEventArgs e);

    /// <summary>
    /// An element a dragged viewer can be dropped on: the wall tells it when a viewer enters,
    /// leaves or is dropped.
    /// </summary>
    public interface IDroppingTarget
    {
        void RaiseViewerOverEvent(WPFTouchPointDevice device, MetaViewer droppedElement);

        void RaiseViewerOffEvent(WPFTouchPointDevice device, MetaViewer droppedElement);

        void RaiseViewerDroppedEvent(WPFTouchPointDevice device, MetaViewer droppedElement);
    }
}
