using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;

namespace Qualadex.Model
{
    /// <summary>
    /// One ink stroke of the whiteboard: its points in the stroke's own space, placed by
    /// Transformation.
    /// </summary>
    public class SimpleStrokeModel : ModelBase
    {
        private ObservableCollection<SerializableStylusPoint> _points;
        private Matrix _transformation = Matrix.Identity;
        private double _strokeWidth = 2;
        private string _color = "#FF000000";

        public SimpleStrokeModel()
        {
            Points = new ObservableCollection<SerializableStylusPoint>();
        }

        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Replacing the collection or changing its items raises PropertyChanged("Points").
        /// </summary>
        public ObservableCollection<SerializableStylusPoint> Points
        {
            get { return _points; }
            set
            {
                if (_points != null)
                {
                    _points.CollectionChanged -= OnPointsChanged;
                }
                _points = value ?? new ObservableCollection<SerializableStylusPoint>();
                _points.CollectionChanged += OnPointsChanged;
                OnPropertyChanged(nameof(Points));
            }
        }

        /// <summary>
        /// Starts as identity (set explicitly, Mono's default(Matrix) is not identity).
        /// </summary>
        public Matrix Transformation
        {
            get { return _transformation; }
            set { SetProperty(ref _transformation, value); }
        }

        public double StrokeWidth
        {
            get { return _strokeWidth; }
            set { SetProperty(ref _strokeWidth, value); }
        }

        /// <summary>
        /// Stroke colour as "#AARRGGBB".
        /// </summary>
        public string Color
        {
            get { return _color; }
            set { SetProperty(ref _color, value); }
        }

        /// <summary>
        /// Bounds of the transformed points, grown by half the stroke width on each side;
        /// Rect.Empty without points.
        /// </summary>
        public Rect TransformedBounds
        {
            get
            {
                Rect bounds = new PolygonRegion(GetTransformedPoints()).Bounds;
                if (!bounds.IsEmpty)
                {
                    bounds.Inflate(StrokeWidth / 2, StrokeWidth / 2);
                }
                return bounds;
            }
        }

        /// <summary>
        /// Convex hull of the transformed points.
        /// </summary>
        public PolygonRegion TransformedConvexHull
        {
            get { return new PolygonRegion(GetTransformedPoints()).ConvexHull ?? new PolygonRegion(); }
        }

        public Point[] GetTransformedPoints()
        {
            Matrix m = Transformation;
            return Points.Select(p => m.Transform(p.ToPoint())).ToArray();
        }

        private void OnPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Points));
        }

        public override string ToString()
        {
            return "Stroke[" + Id + "]";
        }
    }
}
