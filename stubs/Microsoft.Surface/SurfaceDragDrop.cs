// Stand-in for the Surface SDK's drag and drop (Microsoft.Surface.Presentation: SurfaceDragDrop, SurfaceDragCursor,
// SurfaceDragDropEventArgs), carried over WPF's DragDrop: BeginDragDrop starts a WPF drag whose data is the cursor,
// and a WPF drop of such data raises the attached Drop event from the element it landed on.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Microsoft.Surface.Presentation
{
    public static class SurfaceDragDrop
    {
        /// <summary>
        /// Bubbles from the element a dragged cursor is dropped on.
        /// </summary>
        public static readonly RoutedEvent DropEvent = EventManager.RegisterRoutedEvent(
            "Drop", RoutingStrategy.Bubble, typeof(EventHandler<SurfaceDragDropEventArgs>), typeof(SurfaceDragDrop));

        static SurfaceDragDrop()
        {
            // XAML attaches Drop handlers with AddHandler(DropEvent, ...), which touches this class, so the WPF drop
            // is watched before any drag can reach a handler.
            EventManager.RegisterClassHandler(typeof(UIElement), UIElement.DropEvent, new DragEventHandler(OnWpfDrop));
        }

        public static void AddDropHandler(DependencyObject element, EventHandler<SurfaceDragDropEventArgs> handler)
        {
            ((UIElement)element).AddHandler(DropEvent, handler);
        }

        /// <summary>
        /// Starts dragging data from dragSource and returns the cursor at once; the WPF drag (which follows the
        /// pressed mouse, pen or promoted touch) runs right after the caller returns, so the caller can set up the
        /// cursor first.
        /// </summary>
        public static SurfaceDragCursor BeginDragDrop(FrameworkElement dragSource, FrameworkElement draggedElement, FrameworkElement cursorVisual, object data, IEnumerable<InputDevice> devices, DragDropEffects allowedEffects)
        {
            var cursor = new SurfaceDragCursor(data);
            dragSource.Dispatcher.BeginInvoke(new Action(() =>
                DragDrop.DoDragDrop(dragSource, new DataObject(typeof(SurfaceDragCursor), cursor), allowedEffects)));
            return cursor;
        }

        private static void OnWpfDrop(object sender, DragEventArgs e)
        {
            if (e.Handled || !e.Data.GetDataPresent(typeof(SurfaceDragCursor)))
            {
                return;
            }

            var cursor = (SurfaceDragCursor)e.Data.GetData(typeof(SurfaceDragCursor));
            cursor.DropArgs = e;
            var target = e.OriginalSource as UIElement ?? (UIElement)sender;
            target.RaiseEvent(new SurfaceDragDropEventArgs(DropEvent, target, cursor));
            // Raised once from where the cursor landed; the elements further up the route must not raise it again.
            e.Handled = true;
        }
    }

    /// <summary>
    /// The dragged data. The WPF drag shows no cursor visual, so rotating and scaling it do not arise.
    /// </summary>
    public class SurfaceDragCursor
    {
        internal SurfaceDragCursor(object data)
        {
            Data = data;
            CanRotate = true;
            CanScale = true;
        }

        public object Data { get; private set; }

        public bool CanRotate { get; set; }

        public bool CanScale { get; set; }

        internal DragEventArgs DropArgs { get; set; }

        /// <summary>
        /// Where the cursor was dropped, relative to the given element.
        /// </summary>
        public Point GetPosition(IInputElement relativeTo)
        {
            return DropArgs.GetPosition(relativeTo);
        }
    }

    public class SurfaceDragDropEventArgs : RoutedEventArgs
    {
        public SurfaceDragDropEventArgs(RoutedEvent routedEvent, object source, SurfaceDragCursor cursor)
            : base(routedEvent, source)
        {
            Cursor = cursor;
        }

        public SurfaceDragCursor Cursor { get; private set; }
    }
}
