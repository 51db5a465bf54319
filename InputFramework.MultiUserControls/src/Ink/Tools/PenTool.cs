/*
 * A stroke is drawn in three steps that share _stroke and _canvas: the down builds it with
 * attributes cloned from DefaultDrawingAttributes and adds it to the canvas at once, each move
 * appends the touch position, and the up appends the last position, optionally simplifies the
 * points, clears IsCollecting and makes the canvas raise StrokeCollected. Both fields are set
 * together on the down and cleared together on the up or a cancel, so a non-null _stroke always
 * has its canvas.
 */
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using InputFramework.MultiUserControls.Controls;

namespace InputFramework.MultiUserControls.Ink.Tools
{
    /// <summary>
    /// Draws: a down starts a stroke with a copy of DefaultDrawingAttributes (thickness
    /// BrushDimensionInPercent * DefaultBrushMultiplier) and adds it to the canvas's strokes while
    /// it is collected; moves add points; the up finishes it (simplified when enabled) and the
    /// canvas raises StrokeCollected.
    /// </summary>
    public class PenTool : ToolBase
    {
        /// <summary>
        /// Stroke thickness in inner canvas units per unit of BrushDimensionInPercent.
        /// </summary>
        public const double DefaultBrushMultiplier = 10.0;

        /// <summary>
        /// The stroke still being drawn and the canvas it was added to; both null while idle.
        /// </summary>
        private Stroke _stroke;
        private InkCanvas _canvas;

        public PenTool(InkInputDevice device)
            : base(device)
        {
            this.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = Colors.Black,
                FitToCurve = true,
                IgnorePressure = true
            };
            this.BrushDimensionInPercent = 0.3;
            this.StrokeThicknessType = StrokeRenderingType.Uniform;
            this.SimplificationAttributes = new SimplificationAttributes();
        }

        /// <summary>
        /// Colour, curve fitting and tip of new strokes (set per user by the application).
        /// </summary>
        public DrawingAttributes DefaultDrawingAttributes { get; set; }

        public double BrushDimensionInPercent { get; set; }

        public StrokeRenderingType StrokeThicknessType { get; set; }

        public SimplificationAttributes SimplificationAttributes { get; }

        public override void CancelAction()
        {
            if (this._stroke != null)
            {
                this._canvas.Strokes.Remove(this._stroke);
                this._stroke = null;
                this._canvas = null;
            }
        }

        protected internal override void OnDown(InkCanvas canvas, TouchEventArgs e)
        {
            // Discards a stroke left unfinished by a down that had no up, removing it from its
            // canvas.
            this.CancelAction();

            DrawingAttributes attributes = this.DefaultDrawingAttributes.Clone();
            // Width and height come from BrushDimensionInPercent, not from the defaults: with 0.3
            // the pen is 0.3 * 10 = 3 units thick.
            attributes.Width = attributes.Height = this.BrushDimensionInPercent * DefaultBrushMultiplier;
            // Overrides whatever IgnorePressure the defaults hold: pressure affects the thickness
            // only for StrokeRenderingType.Pressure.
            attributes.IgnorePressure = this.StrokeThicknessType != StrokeRenderingType.Pressure;

            Point position = GetInnerPosition(canvas, e);
            this._canvas = canvas;
            this._stroke = new Stroke(new StylusPointCollection { new StylusPoint(position.X, position.Y) }, attributes)
            {
                IsCollecting = true
            };
            // Added while still collecting, so the stroke shows and grows on the canvas as it is
            // drawn.
            canvas.Strokes.Add(this._stroke);
        }

        protected internal override void OnMove(InkCanvas canvas, TouchEventArgs e)
        {
            if (this._stroke != null)
            {
                // Positions are taken relative to the canvas the stroke started on, not the canvas
                // passed with the event.
                this.AddPoint(GetInnerPosition(this._canvas, e));
            }
        }

        protected internal override void OnUp(InkCanvas canvas, TouchEventArgs e)
        {
            if (this._stroke == null)
            {
                return;
            }

            // The fields are cleared before the stroke is finished, so a CancelAction from here on
            // no longer removes it from its canvas.
            Stroke stroke = this._stroke;
            InkCanvas strokeCanvas = this._canvas;
            this._stroke = null;
            this._canvas = null;

            this.AddPointTo(stroke, GetInnerPosition(strokeCanvas, e));
            if (this.SimplificationAttributes.IsEnabled)
            {
                // Simplify keeps the first and last point and returns fewer than three points
                // unchanged.
                var simplified = StrokeSimplifcation.Simplify(stroke.StylusPoints.ToList(),
                    this.SimplificationAttributes.SegmentTolerance, this.SimplificationAttributes.RadialTolerance).ToList();
                stroke.StylusPoints = new StylusPointCollection(simplified);
            }

            // Cleared before StrokeCollected is raised, so its handlers see a finished stroke.
            stroke.IsCollecting = false;
            strokeCanvas.RaiseStrokeCollected(stroke);
        }

        private void AddPoint(Point position)
        {
            this.AddPointTo(this._stroke, position);
        }

        private void AddPointTo(Stroke stroke, Point position)
        {
            // A stroke always holds the point from the down, so the index is valid; a position
            // equal to the last point is not added again, e.g. an up with no movement since the
            // last move adds nothing.
            StylusPoint last = stroke.StylusPoints[stroke.StylusPoints.Count - 1];
            if (last.X != position.X || last.Y != position.Y)
            {
                stroke.StylusPoints.Add(new StylusPoint(position.X, position.Y));
            }
        }
    }
}
