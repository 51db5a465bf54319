using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pinboard.View.Selections
{
    /// <summary>
    /// Lasso selection of the children of a panel. The lasso is the polygon of the points added
    /// so far (closed from the last point back to the first). A child is held by the lasso when at
    /// least percentIntersect percent of the sample points of its bounds lie inside the polygon.
    /// Each point added with update set recomputes the held children and raises SelectionChanged
    /// when they changed.
    /// </summary>
    public class UIElementLassoHitTester
    {
        private const int SamplesPerSide = 5;

        private readonly Panel _panel;
        private readonly int _percentIntersect;
        private readonly bool _includeHidden;
        private readonly List<Point> _points = new List<Point>();
        private readonly HashSet<UIElement> _selected = new HashSet<UIElement>();

        /// <param name="panel">The panel whose children are selected; points are in its coordinates.</param>
        /// <param name="percentIntersect">The share of a child (0-100) that must lie in the lasso.</param>
        /// <param name="includeHidden">Whether children that are not visible can be selected.</param>
        public UIElementLassoHitTester(Panel panel, int percentIntersect, bool includeHidden)
        {
            _panel = panel;
            _percentIntersect = percentIntersect;
            _includeHidden = includeHidden;
        }

        public event UIElementLassoSelectionChangedEventHandler SelectionChanged;

        public IList<Point> Points => _points;

        /// <param name="update">Whether the held children are recomputed now.</param>
        /// <param name="clear">Whether the earlier points are dropped first (a new lasso).</param>
        public void AddPoint(Point point, bool update, bool clear)
        {
            if (clear)
            {
                _points.Clear();
            }

            _points.Add(point);
            if (update)
            {
                Update();
            }
        }

        private void Update()
        {
            var nowSelected = new HashSet<UIElement>();
            if (_points.Count >= 3)
            {
                var lasso = new StreamGeometry();
                using (var context = lasso.Open())
                {
                    context.BeginFigure(_points[0], true, true);
                    context.PolyLineTo(_points.Skip(1).ToList(), true, false);
                }

                foreach (UIElement child in _panel.Children)
                {
                    if ((_includeHidden || child.IsVisible) && IsInLasso(lasso, child))
                    {
                        nowSelected.Add(child);
                    }
                }
            }

            var selected = nowSelected.Where(e => !_selected.Contains(e)).ToList();
            var deselected = _selected.Where(e => !nowSelected.Contains(e)).ToList();
            if (selected.Count == 0 && deselected.Count == 0)
            {
                return;
            }

            _selected.Clear();
            _selected.UnionWith(nowSelected);
            SelectionChanged?.Invoke(this, new UIElementLassoSelectionChangedEventArgs(selected, deselected));
        }

        private bool IsInLasso(Geometry lasso, UIElement child)
        {
            var size = child.RenderSize;
            if (size.Width <= 0 || size.Height <= 0)
            {
                return false;
            }

            var toPanel = child.TransformToAncestor(_panel);
            int inside = 0;
            int total = 0;
            for (int i = 0; i < SamplesPerSide; i++)
            {
                for (int j = 0; j < SamplesPerSide; j++)
                {
                    var sample = new Point(size.Width * (i + 0.5) / SamplesPerSide, size.Height * (j + 0.5) / SamplesPerSide);
                    total++;
                    if (lasso.FillContains(toPanel.Transform(sample)))
                    {
                        inside++;
                    }
                }
            }

            return inside * 100 >= _percentIntersect * total;
        }
    }
}
