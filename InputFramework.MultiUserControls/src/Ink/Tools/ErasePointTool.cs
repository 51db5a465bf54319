/*
 * Erasing follows the device's path as a chain of segments: a down erases at the touch point and
 * remembers it, each move erases along the segment from the remembered point to the new one, so a
 * fast move leaves no gap, and an up erases the last segment and forgets the point. Erase tests
 * every stroke of the canvas against that path and replaces each hit stroke with the pieces that
 * remain outside the eraser.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using InputFramework.MultiUserControls.Controls;

namespace InputFramework.MultiUserControls.Ink.Tools
{
    /// <summary>
    /// Erases the parts of strokes the device's path runs over, with a round eraser of
    /// BrushDimensionInPercent * PenTool.DefaultBrushMultiplier: a hit stroke is replaced by its
    /// remaining pieces.
    /// </summary>
    public class ErasePointTool : ToolBase
    {
        /// <summary>
        /// Null while no down is in progress (before the first down, after an up or a
        /// CancelAction), so OnMove then erases nothing.
        /// </summary>
        private Point? _lastPosition;

        public ErasePointTool(InkInputDevice device)
            : base(device)
        {
            this.BrushDimensionInPercent = 2.0;
        }

        public double BrushDimensionInPercent { get; set; }

        public override void CancelAction()
        {
            this._lastPosition = null;
        }

        protected internal override void OnDown(InkCanvas canvas, TouchEventArgs e)
        {
            Point position = GetInnerPosition(canvas, e);
            this._lastPosition = position;
            this.Erase(canvas, new[] { position });
        }

        protected internal override void OnMove(InkCanvas canvas, TouchEventArgs e)
        {
            if (this._lastPosition == null)
            {
                return;
            }

            Point position = GetInnerPosition(canvas, e);
            this.Erase(canvas, new[] { this._lastPosition.Value, position });
            this._lastPosition = position;
        }

        protected internal override void OnUp(InkCanvas canvas, TouchEventArgs e)
        {
            // Erases the final segment up to the release point before the position is forgotten.
            this.OnMove(canvas, e);
            this._lastPosition = null;
        }

        private void Erase(InkCanvas canvas, Point[] path)
        {
            // With the default 2.0 and a multiplier of 10 the eraser is a 20 by 20 ellipse in
            // inner canvas units.
            double size = this.BrushDimensionInPercent * PenTool.DefaultBrushMultiplier;
            var eraser = new EllipseStylusShape(size, size);

            // A snapshot, because the loop removes and adds strokes in canvas.Strokes; the pieces
            // added in this pass are not tested again.
            foreach (Stroke stroke in canvas.Strokes.ToList())
            {
                if (!stroke.HitTest(path, eraser))
                {
                    continue;
                }

                StrokeCollection rest = stroke.GetEraseResult(path, eraser);
                canvas.Strokes.Remove(stroke);
                foreach (System.Windows.Ink.Stroke piece in rest)
                {
                    // Each piece becomes a new framework stroke with the piece's points and
                    // attributes, so it has no Id.
                    canvas.Strokes.Add(new Stroke(piece.StylusPoints, piece.DrawingAttributes));
                }
            }
        }
    }
}
