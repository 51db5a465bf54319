using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using InputFramework.MultiUserControls.Ink;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// The framework's multi-user ink surface. Its children are laid out as in a Canvas; above
    /// them an inner layer shows the strokes (one DrawingVisual per stroke) and the tools'
    /// elements (e.g. a selection) in inner canvas coordinates, mapped to the canvas by
    /// InnerRenderTransform (pan and zoom of the page manager). Input devices draw into Strokes
    /// through the InkInputManager; a finished stroke raises StrokeCollected. While
    /// RenderAsTexture is on (page animations), the strokes are shown as one bitmap rendered at
    /// RenderAsTextureLODFactor.
    /// </summary>
    public class InkCanvas : Canvas
    {
        public static readonly DependencyProperty StrokesProperty =
            DependencyProperty.Register("Strokes", typeof(ObservableStrokeCollection), typeof(InkCanvas),
                new PropertyMetadata(null, OnStrokesChanged));

        public static readonly DependencyProperty InnerRenderTransformProperty =
            DependencyProperty.Register("InnerRenderTransform", typeof(Transform), typeof(InkCanvas),
                new PropertyMetadata(Transform.Identity, OnInnerRenderTransformChanged));

        public static readonly DependencyProperty RenderAsTextureProperty =
            DependencyProperty.Register("RenderAsTexture", typeof(bool), typeof(InkCanvas),
                new PropertyMetadata(false, OnRenderAsTextureChanged));

        private readonly Canvas _innerLayer;
        private readonly StrokesHost _strokesHost;
        private readonly Image _texture;
        private readonly Dictionary<Stroke, DrawingVisual> _strokeVisuals = new Dictionary<Stroke, DrawingVisual>();
        private bool _textureDirty = true;

        public InkCanvas()
        {
            // A transparent background makes the whole surface hit-testable for touch and pen.
            this.Background = Brushes.Transparent;
            this.RenderAsTextureLODFactor = 1.0;

            this._strokesHost = new StrokesHost();
            this._texture = new Image { Visibility = Visibility.Collapsed, IsHitTestVisible = false };
            this._innerLayer = new Canvas { RenderTransform = this.InnerRenderTransform };
            this._innerLayer.Children.Add(this._strokesHost);
            this._innerLayer.Children.Add(this._texture);
            this.AddVisualChild(this._innerLayer);

            this.Strokes = new ObservableStrokeCollection();
        }

        /// <summary>
        /// Raised when a device has finished a stroke on this canvas (the stroke is in Strokes).
        /// </summary>
        public event EventHandler<StrokeCollectedEventArgs> StrokeCollected;

        /// <summary>
        /// Raised when InnerRenderTransform is replaced or one of its parts changes.
        /// </summary>
        public event EventHandler<GenericChangedEventArgs<Transform>> InnerRenderTransformChanged;

        public ObservableStrokeCollection Strokes
        {
            get { return (ObservableStrokeCollection)this.GetValue(StrokesProperty); }
            set { this.SetValue(StrokesProperty, value); }
        }

        /// <summary>
        /// Maps inner canvas coordinates (the strokes' space) to this canvas.
        /// </summary>
        public Transform InnerRenderTransform
        {
            get { return (Transform)this.GetValue(InnerRenderTransformProperty); }
            set { this.SetValue(InnerRenderTransformProperty, value); }
        }

        /// <summary>
        /// The uniform scale of InnerRenderTransform (1 when the strokes are shown at their size).
        /// </summary>
        public double InnerRenderTransformScaleFactor
        {
            get
            {
                Matrix m = this.InnerRenderTransform.Value;
                return Math.Sqrt(Math.Abs(m.Determinant));
            }
        }

        public bool RenderAsTexture
        {
            get { return (bool)this.GetValue(RenderAsTextureProperty); }
            set { this.SetValue(RenderAsTextureProperty, value); }
        }

        /// <summary>
        /// Scale at which the texture is rendered, relative to inner canvas units.
        /// </summary>
        public double RenderAsTextureLODFactor { get; set; }

        /// <summary>
        /// When true, each switch to RenderAsTexture renders a new bitmap; otherwise the last one
        /// is reused as long as no stroke changed.
        /// </summary>
        public bool AlwaysRenderNewTexture { get; set; }

        /// <summary>
        /// The layer, in inner canvas coordinates, that holds the strokes and the tools' elements.
        /// </summary>
        internal Canvas InnerLayer => this._innerLayer;

        protected override int VisualChildrenCount => base.VisualChildrenCount + 1;

        /// <summary>
        /// Converts a screen point to inner canvas coordinates.
        /// </summary>
        public Point GetInnerCanvasPositionFromScreen(Point screenPoint)
        {
            return this.ToInner(this.PointFromScreen(screenPoint));
        }

        /// <summary>
        /// Converts a point in inner canvas coordinates to the screen.
        /// </summary>
        public Point GetInnerCanvasPositionToScreen(Point innerPoint)
        {
            return this.PointToScreen(this.InnerRenderTransform.Transform(innerPoint));
        }

        /// <summary>
        /// Converts a point given relative to a visual to inner canvas coordinates.
        /// </summary>
        public Point GetInnerCanvasPosition(Point point, Visual relativeTo)
        {
            Point onCanvas = relativeTo == this ? point : relativeTo.TransformToVisual(this).Transform(point);
            return this.ToInner(onCanvas);
        }

        internal void RaiseStrokeCollected(Stroke stroke)
        {
            this.StrokeCollected?.Invoke(this, new StrokeCollectedEventArgs(stroke));
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index == base.VisualChildrenCount)
            {
                return this._innerLayer;
            }

            return base.GetVisualChild(index);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            this._innerLayer.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return base.MeasureOverride(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            Size size = base.ArrangeOverride(arrangeSize);
            this._innerLayer.Arrange(new Rect(arrangeSize));
            return size;
        }

        private Point ToInner(Point onCanvas)
        {
            Matrix inverse = this.InnerRenderTransform.Value;
            inverse.Invert();
            return inverse.Transform(onCanvas);
        }

        private static void OnStrokesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (InkCanvas)d;
            if (e.OldValue is ObservableStrokeCollection oldStrokes)
            {
                oldStrokes.CollectionChanged -= canvas.OnStrokesCollectionChanged;
            }

            canvas.RemoveAllStrokeVisuals();
            if (e.NewValue is ObservableStrokeCollection newStrokes)
            {
                newStrokes.CollectionChanged += canvas.OnStrokesCollectionChanged;
                foreach (Stroke stroke in newStrokes)
                {
                    canvas.AddStrokeVisual(stroke);
                }
            }
        }

        private static void OnInnerRenderTransformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (InkCanvas)d;
            var oldTransform = (Transform)e.OldValue;
            var newTransform = (Transform)e.NewValue ?? Transform.Identity;
            if (oldTransform != null && !oldTransform.IsFrozen)
            {
                oldTransform.Changed -= canvas.OnInnerRenderTransformPartChanged;
            }

            if (!newTransform.IsFrozen)
            {
                newTransform.Changed += canvas.OnInnerRenderTransformPartChanged;
            }

            canvas._innerLayer.RenderTransform = newTransform;
            canvas.InnerRenderTransformChanged?.Invoke(canvas, new GenericChangedEventArgs<Transform>(oldTransform, newTransform));
        }

        private void OnInnerRenderTransformPartChanged(object sender, EventArgs e)
        {
            this.InnerRenderTransformChanged?.Invoke(this, new GenericChangedEventArgs<Transform>(this.InnerRenderTransform, this.InnerRenderTransform));
        }

        private static void OnRenderAsTextureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (InkCanvas)d;
            if ((bool)e.NewValue)
            {
                if (canvas.AlwaysRenderNewTexture || canvas._textureDirty || canvas._texture.Source == null)
                {
                    canvas.RenderTexture();
                }

                canvas._texture.Visibility = Visibility.Visible;
                canvas._strokesHost.Visibility = Visibility.Hidden;
            }
            else
            {
                canvas._texture.Visibility = Visibility.Collapsed;
                canvas._strokesHost.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Renders all stroke visuals into one bitmap covering the strokes' bounds.
        /// </summary>
        private void RenderTexture()
        {
            this._textureDirty = false;
            Rect bounds = this.Strokes?.Count > 0 ? this.Strokes.GetBounds() : Rect.Empty;
            if (bounds.IsEmpty || bounds.Width <= 0 || bounds.Height <= 0)
            {
                this._texture.Source = null;
                return;
            }

            double lod = this.RenderAsTextureLODFactor > 0 ? this.RenderAsTextureLODFactor : 1.0;
            int pixelWidth = Math.Max(1, (int)Math.Ceiling(bounds.Width * lod));
            int pixelHeight = Math.Max(1, (int)Math.Ceiling(bounds.Height * lod));

            var drawing = new DrawingVisual();
            using (DrawingContext dc = drawing.RenderOpen())
            {
                dc.PushTransform(new ScaleTransform(lod, lod));
                dc.PushTransform(new TranslateTransform(-bounds.X, -bounds.Y));
                foreach (Stroke stroke in this.Strokes)
                {
                    stroke.Draw(dc);
                }
            }

            var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(drawing);
            bitmap.Freeze();

            this._texture.Source = bitmap;
            this._texture.Width = bounds.Width;
            this._texture.Height = bounds.Height;
            Canvas.SetLeft(this._texture, bounds.X);
            Canvas.SetTop(this._texture, bounds.Y);
        }

        private void OnStrokesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Stroke stroke in e.OldItems)
                {
                    this.RemoveStrokeVisual(stroke);
                }
            }

            if (e.NewItems != null)
            {
                foreach (Stroke stroke in e.NewItems)
                {
                    this.AddStrokeVisual(stroke);
                }
            }
        }

        private void AddStrokeVisual(Stroke stroke)
        {
            if (this._strokeVisuals.ContainsKey(stroke))
            {
                return;
            }

            var visual = new DrawingVisual();
            this._strokeVisuals.Add(stroke, visual);
            this._strokesHost.Add(visual);
            stroke.Invalidated += this.OnStrokeInvalidated;
            DrawStroke(stroke, visual);
            this._textureDirty = true;
        }

        private void RemoveStrokeVisual(Stroke stroke)
        {
            if (this._strokeVisuals.TryGetValue(stroke, out DrawingVisual visual))
            {
                stroke.Invalidated -= this.OnStrokeInvalidated;
                this._strokesHost.Remove(visual);
                this._strokeVisuals.Remove(stroke);
                this._textureDirty = true;
            }
        }

        private void RemoveAllStrokeVisuals()
        {
            foreach (Stroke stroke in new List<Stroke>(this._strokeVisuals.Keys))
            {
                this.RemoveStrokeVisual(stroke);
            }
        }

        private void OnStrokeInvalidated(object sender, EventArgs e)
        {
            var stroke = (Stroke)sender;
            if (this._strokeVisuals.TryGetValue(stroke, out DrawingVisual visual))
            {
                DrawStroke(stroke, visual);
                this._textureDirty = true;
            }
        }

        private static void DrawStroke(Stroke stroke, DrawingVisual visual)
        {
            using (DrawingContext dc = visual.RenderOpen())
            {
                stroke.Draw(dc);
            }
        }

        /// <summary>
        /// Hosts the strokes' visuals; only the drawn ink is hit-testable, and it does not take
        /// input away from the canvas.
        /// </summary>
        private class StrokesHost : FrameworkElement
        {
            private readonly VisualCollection _visuals;

            public StrokesHost()
            {
                this._visuals = new VisualCollection(this);
                this.IsHitTestVisible = false;
            }

            protected override int VisualChildrenCount => this._visuals.Count;

            public void Add(Visual visual)
            {
                this._visuals.Add(visual);
            }

            public void Remove(Visual visual)
            {
                this._visuals.Remove(visual);
            }

            protected override Visual GetVisualChild(int index)
            {
                return this._visuals[index];
            }
        }
    }
}
