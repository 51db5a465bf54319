using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using InputFramework.MultiUserControls.Utilities;
using System.Windows.Media;

namespace Qualadex.Model
{
    /// <summary>
    /// A content element of the whiteboard (image, text). It has a natural size at the origin and
    /// is placed by Transformation.
    /// </summary>
    public class ContentModel : ModelBase
    {
        private Matrix _transformation = Matrix.Identity;
        private double _width;
        private double _height;

        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Placement of the element; starts as identity (set explicitly, Mono's default(Matrix) is
        /// not identity).
        /// </summary>
        public Matrix Transformation
        {
            get { return _transformation; }
            set { SetProperty(ref _transformation, value); }
        }

        public double Width
        {
            get { return _width; }
            set { SetProperty(ref _width, value); }
        }

        public double Height
        {
            get { return _height; }
            set { SetProperty(ref _height, value); }
        }

        /// <summary>
        /// Untransformed area of the element: (0, 0, Width, Height).
        /// </summary>
        public Rect LocalBounds => new Rect(0, 0, Math.Max(0, Width), Math.Max(0, Height));

        /// <summary>
        /// The corners of LocalBounds mapped through Transformation (top left, top right, bottom
        /// right, bottom left).
        /// </summary>
        public IEnumerable<Point> TransformedHull => GeometryHelper.TransformCorners(LocalBounds, Transformation);

        public Rect GetTransformedBounds()
        {
            return new PolygonRegion(TransformedHull).Bounds;
        }

        public override string ToString()
        {
            return GetType().Name + "[" + Id + "]";
        }
    }
}
