using System.Windows;
using System.Windows.Media;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities.QuadTree;

namespace Qualadex.Controls
{
    /// <summary>
    /// Debug overlay (Ctrl+Alt+F12): outlines the bounds of the strokes a quad tree finds in the visible area, in
    /// inner canvas coordinates (ViewTransform is the ink canvas's inner transform).
    /// </summary>
    public class QuadTreeDebugView : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source", typeof(QuadTree<Stroke>), typeof(QuadTreeDebugView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Pen OutlinePen = CreatePen();

        /// <summary>
        /// The quad tree of the canvas's strokes.
        /// </summary>
        public QuadTree<Stroke> Source
        {
            get { return (QuadTree<Stroke>)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public Transform ViewTransform
        {
            get { return this.RenderTransform; }
            set { this.RenderTransform = value; }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.Source == null)
            {
                return;
            }

            // The visible area in data space: the element's area mapped back through the view transform.
            Rect visible = new Rect(this.RenderSize);
            GeneralTransform toData = this.RenderTransform.Inverse;
            if (toData != null)
            {
                visible = toData.TransformBounds(visible);
            }

            foreach (IQuadObject item in this.Source.Query(visible))
            {
                if (!item.Bounds.IsEmpty)
                {
                    drawingContext.DrawRectangle(null, OutlinePen, item.Bounds);
                }
            }
        }

        private static Pen CreatePen()
        {
            var pen = new Pen(Brushes.OrangeRed, 1);
            pen.Freeze();
            return pen;
        }
    }
}
