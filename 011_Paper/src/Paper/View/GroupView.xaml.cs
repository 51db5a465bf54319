using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using InputFramework.MultiUserControls.Ink.Tools.Select;
using Paper.ViewModel;

namespace Paper.View
{
    /// <summary>
    /// The outline of a group on the page overview. Points are the corners of the group's pages on
    /// the overview canvas; the outline is their convex hull. PagePlacementHelper keeps new pages
    /// out of it.
    /// </summary>
    public partial class GroupView : UserControl
    {
        private IEnumerable<Point> _points = Enumerable.Empty<Point>();

        public GroupView()
        {
            InitializeComponent();
        }

        public GroupViewModel OwnerGroup { get; set; }

        public IEnumerable<Point> Points
        {
            get { return _points; }
            set
            {
                _points = value ?? Enumerable.Empty<Point>();
                List<Point> hull = ConvexHull.GetHull(_points);
                if (hull.Count < 3)
                {
                    uxPath.Data = null;
                    return;
                }

                var figure = new PathFigure { StartPoint = hull[0], IsClosed = true, IsFilled = true };
                figure.Segments.Add(new PolyLineSegment(hull.Skip(1), true));
                var geometry = new PathGeometry();
                geometry.Figures.Add(figure);
                uxPath.Data = geometry;
            }
        }
    }
}
