using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using InputFramework.MultiUserControls.Controls;

namespace InputFramework.MultiUserControls.Ink.Tools.Select
{
    /// <summary>
    /// Lasso selection: a down starts a loop (the previous selection is dropped), the up selects
    /// the strokes that lie mostly inside it and shows them in a SelectAdorner, which moves and
    /// scales them.
    /// </summary>
    public class SelectTool : ToolBase
    {
        /// <summary>
        /// Share of a stroke's length that must lie inside the loop.
        /// </summary>
        private const int LassoPercentage = 60;

        private readonly List<Point> _lasso = new List<Point>();
        private Polyline _lassoLine;
        private InkCanvas _canvas;

        public SelectTool(InkInputDevice device)
            : base(device)
        {
            this.VM = new SelectionAdornerViewModel();
        }

        public SelectionAdornerViewModel VM { get; }

        /// <summary>
        /// When true, the loop stays visible after the selection is made.
        /// </summary>
        public bool Debug { get; set; }

        public override void CancelAction()
        {
            this.RemoveLasso();
            if (this.VM.Adorner != null)
            {
                this.VM.Adorner.Remove();
                this.VM.Adorner = null;
            }

            this.VM.InkSelection.Clear();
        }

        protected internal override void OnDown(InkCanvas canvas, TouchEventArgs e)
        {
            this.CancelAction();
            this._canvas = canvas;
            this._lassoLine = new Polyline
            {
                Stroke = Brushes.DimGray,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 2, 2 },
                IsHitTestVisible = false
            };
            canvas.InnerLayer.Children.Add(this._lassoLine);
            this.AddLassoPoint(GetInnerPosition(canvas, e));
        }

        protected internal override void OnMove(InkCanvas canvas, TouchEventArgs e)
        {
            if (this._lassoLine != null)
            {
                this.AddLassoPoint(GetInnerPosition(this._canvas, e));
            }
        }

        protected internal override void OnUp(InkCanvas canvas, TouchEventArgs e)
        {
            if (this._lassoLine == null)
            {
                return;
            }

            this.AddLassoPoint(GetInnerPosition(this._canvas, e));
            if (this._lasso.Count >= 3)
            {
                foreach (Stroke stroke in this._canvas.Strokes.Where(s => s.HitTest(this._lasso, LassoPercentage)))
                {
                    this.VM.InkSelection.Add(stroke);
                }
            }

            if (!this.Debug)
            {
                this.RemoveLasso();
            }

            if (this.VM.InkSelection.Count > 0)
            {
                this.VM.Adorner = new SelectAdorner(this, this._canvas, this.VM.InkSelection);
            }
        }

        /// <summary>
        /// Gives the selection up to another device's select tool (no strokes are changed).
        /// </summary>
        internal void Release()
        {
            this.RemoveLasso();
            this.VM.Adorner = null;
            this.VM.InkSelection.Clear();
        }

        /// <summary>
        /// Takes over a selection grabbed from another device.
        /// </summary>
        internal void TakeOver(SelectAdorner adorner)
        {
            this.CancelAction();
            this.VM.Adorner = adorner;
            foreach (System.Windows.Ink.Stroke stroke in adorner.Strokes)
            {
                this.VM.InkSelection.Add(stroke);
            }
        }

        private void AddLassoPoint(Point point)
        {
            this._lasso.Add(point);
            this._lassoLine.Points.Add(point);
        }

        private void RemoveLasso()
        {
            if (this._lassoLine != null)
            {
                this._canvas.InnerLayer.Children.Remove(this._lassoLine);
                this._lassoLine = null;
            }

            this._lasso.Clear();
        }
    }
}
