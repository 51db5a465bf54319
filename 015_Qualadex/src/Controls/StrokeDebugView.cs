using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Qualadex.Model;

namespace Qualadex.Controls
{
    /// <summary>
    /// Debug overlay (Ctrl+Alt+F11): the stored points of every stroke of the model as dots and the stroke bounds,
    /// in inner canvas coordinates (ViewTransform is the ink canvas's inner transform). Redrawn when shown.
    /// </summary>
    public class StrokeDebugView : FrameworkElement
    {
        private static readonly Brush PointBrush = Brushes.Magenta;
        private static readonly Pen BoundsPen = new Pen(Brushes.SteelBlue, 1);

        public StrokeDebugView()
        {
            this.IsVisibleChanged += (s, e) => this.InvalidateVisual();
        }

        /// <summary>
        /// Gives the strokes to show.
        /// </summary>
        public Func<IEnumerable<SimpleStrokeModel>> Strokes { get; set; }

        public Transform ViewTransform
        {
            get { return this.RenderTransform; }
            set { this.RenderTransform = value; }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (!this.IsVisible || this.Strokes == null)
            {
                return;
            }
            foreach (SimpleStrokeModel stroke in this.Strokes().ToList())
            {
                Matrix transformation = stroke.Transformation;
                foreach (var point in stroke.Points)
                {
                    drawingContext.DrawEllipse(PointBrush, null, transformation.Transform(point.ToPoint()), 1.5, 1.5);
                }
                if (!stroke.TransformedBounds.IsEmpty)
                {
                    drawingContext.DrawRectangle(null, BoundsPen, stroke.TransformedBounds);
                }
            }
        }
    }
}
