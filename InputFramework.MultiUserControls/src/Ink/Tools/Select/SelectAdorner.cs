using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Input.Snapping;
using InkCanvas = InputFramework.MultiUserControls.Controls.InkCanvas;

namespace InputFramework.MultiUserControls.Ink.Tools.Select
{
    /// <summary>
    /// Shows a selection on its ink canvas (the hull of the selected strokes and a scale handle)
    /// and moves the strokes when dragged. A device other than the selecting one that touches it
    /// grabs the selection: SelectionPreviewGrabbedEvent and SelectionGrabbedEvent are raised and
    /// that device's select tool takes the selection over. While dragged, the selection's bounds go
    /// through the application's snapping strategy (GetSnappingController) and, when dropped,
    /// through its drop fitting strategy (GetDropFittingStrategy).
    /// </summary>
    public class SelectAdorner : Canvas
    {
        public static readonly RoutedEvent SelectionPreviewGrabbedEvent =
            EventManager.RegisterRoutedEvent("SelectionPreviewGrabbed", RoutingStrategy.Tunnel, typeof(SelectionGrabbedEventHandler), typeof(SelectAdorner));

        public static readonly RoutedEvent SelectionGrabbedEvent =
            EventManager.RegisterRoutedEvent("SelectionGrabbed", RoutingStrategy.Bubble, typeof(SelectionGrabbedEventHandler), typeof(SelectAdorner));

        private readonly InkCanvas _canvas;
        private readonly StrokeCollection _strokes;
        private readonly ConvexHull _hull;
        private readonly SelectHandle _scaleHandle;
        private Point? _lastPosition;
        private ISnappingStrategy _snapping;
        private Rect _dragBounds;
        private Matrix _dragTransformation = Matrix.Identity;

        public SelectAdorner(SelectTool owner, InkCanvas canvas, StrokeCollection strokes)
        {
            this.Owner = owner;
            this._canvas = canvas;
            this._strokes = new StrokeCollection(strokes);
            this.Selection = this._strokes;
            this.Background = Brushes.Transparent;

            this._hull = new ConvexHull
            {
                Stroke = Brushes.DimGray,
                StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection { 4, 2 }
            };
            this._scaleHandle = new SelectHandle();
            this._scaleHandle.Dragged += this.OnScaleHandleDragged;
            this._scaleHandle.AddHandler(TouchUpEvent, new EventHandler<TouchEventArgs>((s, e) => this.OnDragCompleted()), true);
            this.Children.Add(this._hull);
            this.Children.Add(this._scaleHandle);

            canvas.InnerLayer.Children.Add(this);
            this.UpdateLayoutFromStrokes();
        }

        public event SelectionGrabbedEventHandler SelectionPreviewGrabbed
        {
            add { this.AddHandler(SelectionPreviewGrabbedEvent, value); }
            remove { this.RemoveHandler(SelectionPreviewGrabbedEvent, value); }
        }

        public event SelectionGrabbedEventHandler SelectionGrabbed
        {
            add { this.AddHandler(SelectionGrabbedEvent, value); }
            remove { this.RemoveHandler(SelectionGrabbedEvent, value); }
        }

        /// <summary>
        /// Asked when a drag of the adorner starts: the strategy that places the moved selection's
        /// bounds, or null (no provider, or snapping off) for a free move.
        /// </summary>
        public static Func<SelectAdorner, ISnappingStrategy> GetSnappingController { get; set; }

        /// <summary>
        /// Asked when a drag ends: the strategy that fits the dropped selection, or null.
        /// </summary>
        public static Func<ISnappingStrategy> GetDropFittingStrategy { get; set; }

        /// <summary>
        /// Called when a drag that moved or scaled the selection ends, with the selected strokes
        /// and the transformation the whole drag applied to them.
        /// </summary>
        public static Action<StrokeCollection, Matrix> SelectionTransformed { get; set; }

        /// <summary>
        /// The select tool that owns the selection.
        /// </summary>
        public SelectTool Owner { get; private set; }

        /// <summary>
        /// The selection shown: the selected strokes, or an application's selection object set
        /// in their place.
        /// </summary>
        public object Selection { get; set; }

        /// <summary>
        /// The selected strokes.
        /// </summary>
        internal StrokeCollection Strokes => this._strokes;

        /// <summary>
        /// Takes the adorner off its canvas.
        /// </summary>
        public void Remove()
        {
            this._canvas.InnerLayer.Children.Remove(this);
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            InkInputDevice device = this.Owner.Device.Manager.GetDevice(e.TouchDevice);
            if (device != null && device != this.Owner.Device)
            {
                InkInputDevice oldOwner = this.Owner.Device;
                var preview = new SelectionGrabbedEventArgs(SelectionPreviewGrabbedEvent, this, oldOwner, device);
                this.RaiseEvent(preview);
                if (!preview.Handled)
                {
                    this.RaiseEvent(new SelectionGrabbedEventArgs(SelectionGrabbedEvent, this, oldOwner, device));
                }

                var newTool = (SelectTool)device.GetTool(typeof(SelectTool));
                device.ActiveTool = newTool;
                this.Owner.Release();
                this.Owner = newTool;
                newTool.TakeOver(this);
            }

            this._lastPosition = e.GetTouchPoint(this._canvas.InnerLayer).Position;
            this._dragBounds = this._strokes.GetBounds();
            this._snapping = GetSnappingController?.Invoke(this);
            e.TouchDevice.Capture(this);
            e.Handled = true;
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            if (this._lastPosition != null && e.TouchDevice.Captured == this)
            {
                Point position = e.GetTouchPoint(this._canvas.InnerLayer).Position;
                Vector delta = position - this._lastPosition.Value;
                this._lastPosition = position;
                // The unsnapped bounds follow the finger, so a snapped selection leaves its guide
                // or cell again once the finger has moved far enough.
                this._dragBounds.Offset(delta);
                this.MoveTo(this._snapping != null ? this._snapping.Snap(this._dragBounds) : this._dragBounds);
            }

            e.Handled = true;
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            if (this._lastPosition != null)
            {
                ISnappingStrategy dropFitting = GetDropFittingStrategy?.Invoke();
                if (dropFitting != null)
                {
                    this.MoveTo(dropFitting.Snap(this._strokes.GetBounds()));
                }

                this.OnDragCompleted();
            }

            this._snapping = null;
            this._lastPosition = null;
            e.TouchDevice.Capture(null);
            e.Handled = true;
        }

        /// <summary>
        /// Moves and scales the strokes so that their bounds become target.
        /// </summary>
        private void MoveTo(Rect target)
        {
            Rect bounds = this._strokes.GetBounds();
            if (bounds.IsEmpty || target.IsEmpty)
            {
                return;
            }

            var matrix = new Matrix(1, 0, 0, 1, -bounds.X, -bounds.Y);
            matrix.Scale(bounds.Width > 0 ? target.Width / bounds.Width : 1, bounds.Height > 0 ? target.Height / bounds.Height : 1);
            matrix.Translate(target.X, target.Y);
            this._strokes.Transform(matrix, false);
            this._dragTransformation.Append(matrix);
            this.UpdateLayoutFromStrokes();
        }

        private void OnScaleHandleDragged(object sender, Vector delta)
        {
            Rect bounds = this._strokes.GetBounds();
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }

            double scale = Math.Max((bounds.Width + delta.X) / bounds.Width, (bounds.Height + delta.Y) / bounds.Height);
            if (scale <= 0.05)
            {
                return;
            }

            var matrix = Matrix.Identity;
            matrix.ScaleAt(scale, scale, bounds.X, bounds.Y);
            this._strokes.Transform(matrix, false);
            this._dragTransformation.Append(matrix);
            this.UpdateLayoutFromStrokes();
        }

        private void OnDragCompleted()
        {
            if (!this._dragTransformation.IsIdentity)
            {
                SelectionTransformed?.Invoke(this._strokes, this._dragTransformation);
            }

            this._dragTransformation = Matrix.Identity;
        }

        /// <summary>
        /// Places the adorner over the strokes' bounds and redraws the hull.
        /// </summary>
        internal void UpdateLayoutFromStrokes()
        {
            Rect bounds = this._strokes.GetBounds();
            if (bounds.IsEmpty)
            {
                this.Visibility = Visibility.Collapsed;
                return;
            }

            this.Visibility = Visibility.Visible;
            SetLeft(this, bounds.X);
            SetTop(this, bounds.Y);
            this.Width = bounds.Width;
            this.Height = bounds.Height;

            this._hull.Points = this._strokes
                .SelectMany(s => s.StylusPoints.Select(p => new Point(p.X - bounds.X, p.Y - bounds.Y)))
                .ToList();
            SetLeft(this._scaleHandle, bounds.Width - this._scaleHandle.Width / 2);
            SetTop(this._scaleHandle, bounds.Height - this._scaleHandle.Height / 2);
        }
    }
}
