/*
 * Draws a rounded outline around a set of points, or around a stack icon, and keeps that icon
 * centred on the hull of the points. Points arrive through AddDataPoints or ResetDataPoints and go
 * into a PolygonRegion. UpdateHullPoints then rounds the region's hull and copies its points into
 * PART_Fill. The dependency properties copy stroke, fill and dash settings onto PART_Fill and
 * PART_Border, and thicknesses are multiplied by the UI scale factor first. UseIconBounds decides
 * whether the drawn outline, and HullPoints, come from the data points or from the icon's corner
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Pinboard.Properties;
using InputFramework.MultiUserControls.Utilities;

namespace Pinboard.View
{
    /// <summary>
    /// Interaction logic for ConvexHull.xaml
    /// </summary>
    public partial class ConvexHull : UserControl
    {
        /// <summary>
        /// Offset passed to RoundOffset for the hull of the data points; the icon-bounds hull is
        /// rounded with 3 instead.
        /// </summary>
        public const double ConvexHullRoundOffset = 20;

        /// <summary>
        /// Holds every data point added since the last reset. Its ConvexHull can be null, as when
        /// no points have been added, and HullCenter and UpdateHullPoints both check for that.
        /// </summary>
        private PolygonRegion _region = new PolygonRegion();
        /// <summary>
        /// Rebuilt from the stack icon's corner coordinates on each update while UseIconBounds is
        /// set; otherwise it is left untouched.
        /// </summary>
        private PolygonRegion _stackIconRegion = new PolygonRegion();
        /// <summary>
        /// When false, UpdateStackIconPosition leaves the icon's transform as it is, so the icon
        /// stops following the hull.
        /// </summary>
        public bool UpdateIconPosition { get; set; } = true;

        /// <summary>
        /// Stored unscaled; the change callback writes the scaled value to PART_Border.
        /// </summary>
        public static readonly DependencyProperty HitBorderThicknessProperty = DependencyProperty.Register(
            "HitBorderThickness",
            typeof (double),
            typeof (ConvexHull),
            new UIPropertyMetadata(0.0, OnHitBorderThicknessChanged));

        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register(
            "StrokeThickness",
            typeof (double),
            typeof (ConvexHull),
            new UIPropertyMetadata(0.0, OnStrokeThicknessChanged));

        public static readonly DependencyProperty PenStyleProperty = DependencyProperty.Register(
            "PenStyle",
            typeof (Pen),
            typeof (ConvexHull),
            new UIPropertyMetadata(null, OnPenStyleChanged));

        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            "Stroke",
            typeof (Brush),
            typeof (ConvexHull),
            new UIPropertyMetadata(null, OnStrokeChanged));

        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            "Fill",
            typeof (Brush),
            typeof (ConvexHull),
            new UIPropertyMetadata(null, OnFillChanged));

        public static readonly DependencyProperty ClippingGeometryProperty = DependencyProperty.Register(
            "ClippingGeometry",
            typeof (Geometry),
            typeof (ConvexHull),
            new UIPropertyMetadata(null));

        public ConvexHull()
        {
            InitializeComponent();
        }

        public double HitBorderThickness
        {
            get { return (double) GetValue(HitBorderThicknessProperty); }
            set { SetValue(HitBorderThicknessProperty, value); }
        }

        private static void OnHitBorderThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var convexHull = (ConvexHull) d;
            // The scale factor is read at the moment of the change: for example, 4 at a factor of
            // 1.5 gives a border of 6. This callback does not reapply it until the property
            // changes again.
            convexHull.PART_Border.StrokeThickness = convexHull.HitBorderThickness * Settings.Default.UIScaleFactor;
        }

        public double StrokeThickness
        {
            get { return (double) GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        private static void OnStrokeThicknessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var convexHull = (ConvexHull) d;
            // Same scaling as the hit border, applied to the visible outline.
            convexHull.PART_Fill.StrokeThickness = convexHull.StrokeThickness * Settings.Default.UIScaleFactor;
        }

        public Pen PenStyle
        {
            get { return (Pen) GetValue(PenStyleProperty); }
            set { SetValue(PenStyleProperty, value); }
        }

        private static void OnPenStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var convexHull = (ConvexHull) d;
            // A null pen leaves the previous dash settings in place.
            if (convexHull.PenStyle == null)
            {
                return;
            }
            convexHull.PART_Fill.StrokeDashArray = convexHull.PenStyle.DashStyle.Dashes;
            // The dash cap is also used for both line ends, so open ends match the dash ends.
            convexHull.PART_Fill.StrokeDashCap = convexHull.PART_Fill.StrokeEndLineCap = convexHull.PART_Fill.StrokeStartLineCap = convexHull.PenStyle.DashCap;
        }

        public Brush Stroke
        {
            get { return (Brush) GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// Stroke and Fill are passed to PART_Fill without scaling.
        /// </summary>
        private static void OnStrokeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var convexHull = (ConvexHull) d;
            convexHull.PART_Fill.Stroke = convexHull.Stroke;
        }

        public Brush Fill
        {
            get { return (Brush) GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        private static void OnFillChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var convexHull = (ConvexHull) d;
            convexHull.PART_Fill.Fill = convexHull.Fill;
        }

        /// <summary>
        /// Has no change callback, so nothing in this class copies it onto a part.
        /// </summary>
        public Geometry ClippingGeometry
        {
            get { return (Geometry) GetValue(ClippingGeometryProperty); }
            set { SetValue(ClippingGeometryProperty, value); }
        }

        public FrameworkElement FillElement { get { return PART_Fill; } }
        public FrameworkElement BorderElement { get { return PART_Border; } }

        /// <summary>
        /// Throws instead of returning a default point while the region has no hull.
        /// </summary>
        public Point HullCenter
        {
            get
            {
                if (_region.ConvexHull == null)
                {
                    throw new InvalidOperationException("No points have yet been added. ConvexHull is null");
                }
                return _region.ConvexHull.Center;
            }
        }

        /// <summary>
        /// Centre of the whole point set as the region computes it, which can differ from
        /// HullCenter.
        /// </summary>
        public Point PointsCenter
        {
            get { return _region.Center; }
        }

        public bool HasPoints
        {
            get { return _region.Points.Count > 0; }
        }

        /// <summary>
        /// Follows UseIconBounds, so callers get the same hull whose points are drawn.
        /// </summary>
        public PolygonRegion HullPoints
        {
            get
            {
                if (!UseIconBounds)
                {
                    return _region.ConvexHull;
                }
                else
                {
                    return _stackIconRegion.ConvexHull;
                }
            }
        }

        /// <summary>
        /// Read only during an update, so changing it has no visible effect until points are added
        /// or reset.
        /// </summary>
        public bool UseIconBounds { get; set; }

        /// <summary>
        /// Points accumulate across calls, and the hull is recomputed and redrawn at once.
        /// </summary>
        public void AddDataPoints(IEnumerable<Point> p)
        {
            _region.AddPointRange(p);
            UpdateHullPoints();
        }

        public void ResetDataPoints(IEnumerable<Point> p)
        {
            // Clearing first makes the new points replace the old set instead of adding to it.
            _region.Clear();
            AddDataPoints(p);
        }

        public void UpdateStackIconPosition()
        {
            if (UpdateIconPosition)
            {
                // Puts the icon's centre on the hull centre: a centre of (200, 150) with a 40 by
                // 30 icon gives an offset of (180, 135). Before the icon is laid out, ActualWidth
                // and ActualHeight are 0, so its top-left corner lands on the centre.
                uxStackIcon.RenderTransform = new TranslateTransform(_region.ConvexHull.Center.X - uxStackIcon.ActualWidth / 2, _region.ConvexHull.Center.Y - uxStackIcon.ActualHeight / 2);
            }
        }

        private void UpdateHullPoints()
        {
            // Nothing to draw yet; the outline and icon keep their previous state.
            if (_region.ConvexHull == null)
                return;

            // Called before the points are read, so any change it makes to the hull is what gets
            // drawn.
            _region.ConvexHull.RoundOffset(ConvexHullRoundOffset);

            if (!UseIconBounds)
            {
                PART_Fill.Points = _region.ConvexHull.Points;
                // In data-point mode the icon only follows the hull and does not shape it.
                UpdateStackIconPosition();
            }
            else if (UseIconBounds)
            {
                // The icon is moved and laid out first so that its corner coordinates, taken
                // relative to the wall's content space, reflect the new position.
                UpdateStackIconPosition();
                uxStackIcon.UpdateLayout();
                List<Point> cornerCoordinates = uxStackIcon.GetCornerCoordinates(MainView.Instance.uxWallView.uxContentSpace);
                // Cleared each time so the icon hull holds only the current corners.
                _stackIconRegion.Clear();
                _stackIconRegion.AddPointRange(cornerCoordinates);
                // Uses a much smaller rounding offset than the 20 used for the data hull.
                _stackIconRegion.ConvexHull.RoundOffset(3); //arbitrary
                PART_Fill.Points =
                    _stackIconRegion.ConvexHull.Points;
            }
        }
    }
}
