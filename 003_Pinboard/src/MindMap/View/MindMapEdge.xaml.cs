/*
 * Draws a curved connector between two MetaContainer elements and keeps it in step with them.
 * Assigning Start or End subscribes to that container's item Position changes, size changes and
 * visibility changes. Each of these requests a single deferred redraw through the dispatcher.
 * UpdateEdge orders the two containers left to right and takes one anchor point on each, in
 * VisualReference coordinates. It then has the shared renderer build a Bezier path between the
 * anchors and places the two arrow-head paths at them. The edge stays collapsed unless both
 * containers are visible.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Pinboard.View;
using Point = System.Windows.Point;

namespace Pinboard.MindMap.View
{
    /// <summary>
    /// Interaction logic for MindMapEdge.xaml
    /// </summary>
    public partial class MindMapEdge: UserControl, IDisposable
    {
        /// <summary>
        /// One renderer serves every edge; it keeps only static settings, so sharing it is
        /// harmless.
        /// </summary>
        private static readonly IEdgeRenderer EdgeRenderer = new MindMapEdgeRenderer();

        /// <summary>
        /// The metadata default is null, but both constructors give each instance its own black
        /// brush.
        /// </summary>
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke",
                typeof(Brush), typeof(MindMapEdge),
                new UIPropertyMetadata(null));

        public static readonly DependencyProperty StrokeThicknessProperty =
            DependencyProperty.Register("StrokeThickness",
                typeof(double), typeof(MindMapEdge),
                new UIPropertyMetadata(2.0));

        public static readonly DependencyProperty DashStyleProperty =
            DependencyProperty.Register("DashStyle",
                typeof(DashStyle), typeof(MindMapEdge),
                new UIPropertyMetadata(DashStyles.Solid));

        /// <summary>
        /// Changing an arrow's geometry can switch that side's head size between 0 and
        /// ArrowHeadSize, so the edge is redrawn.
        /// </summary>
        public static readonly DependencyProperty StartArrowProperty =
            DependencyProperty.Register("StartArrow",
                typeof(PathGeometry), typeof(MindMapEdge),
                new UIPropertyMetadata(null, OnStartArrowChanged));

        public static readonly DependencyProperty EndArrowProperty =
            DependencyProperty.Register("EndArrow",
                typeof(PathGeometry), typeof(MindMapEdge),
                new UIPropertyMetadata(null, OnEndArrowChanged));

        /// <summary>
        /// Scales the head transform and, halved, shortens the curve at each side that has an
        /// arrow.
        /// </summary>
        public static readonly DependencyProperty ArrowHeadSizeProperty =
            DependencyProperty.Register("ArrowHeadSize",
                typeof(double), typeof(MindMapEdge),
                new UIPropertyMetadata(1.0, OnArrowHeadSizeChanged));

        /// <summary>
        /// These back Start and End; their setters must move event subscriptions whenever they
        /// change.
        /// </summary>
        private MetaContainer _start, _end;

        public MindMapEdge()
        {
            Stroke = new SolidColorBrush(Colors.Black);
            InitializeComponent();
        }

        /// <summary>
        /// The parameterless constructor leaves VisualReference null, so it must be set before any
        /// update runs.
        /// </summary>
        public MindMapEdge(UIElement visualReference)
        {
            VisualReference = visualReference;
            Stroke = new SolidColorBrush(Colors.Black);
            InitializeComponent();
        }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        public DashStyle DashStyle
        {
            get { return (DashStyle)GetValue(DashStyleProperty); }
            set { SetValue(DashStyleProperty, value); }
        }

        public PathGeometry StartArrow
        {
            get { return (PathGeometry)GetValue(StartArrowProperty); }
            set { SetValue(StartArrowProperty, value); }
        }

        private static void OnStartArrowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MindMapEdge)d).PostUpdateEdge();
        }

        public PathGeometry EndArrow
        {
            get { return (PathGeometry)GetValue(EndArrowProperty); }
            set { SetValue(EndArrowProperty, value); }
        }

        private static void OnEndArrowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MindMapEdge)d).PostUpdateEdge();
        }

        public double ArrowHeadSize
        {
            get { return (double)GetValue(ArrowHeadSizeProperty); }
            set { SetValue(ArrowHeadSizeProperty, value); }
        }

        private static void OnArrowHeadSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MindMapEdge)d).PostUpdateEdge();
        }

        /// <summary>
        /// Anchor points are converted into this element's coordinates; UpdateEdge throws
        /// InvalidOperationException while it is null.
        /// </summary>
        public UIElement VisualReference { get; set; }

        public MetaContainer Start
        {
            get { return _start; }
            set
            {
                // The old container is detached before the new one is wired, so a replaced
                // container no longer triggers redraws. The redraw here is synchronous, not
                // posted.
                UnWireEvents(_start);
                _start = value;
                WireEvents(_start);

                UpdateEdge();
            }
        }

        public MetaContainer End
        {
            get { return _end; }
            set
            {
                UnWireEvents(_end);
                _end = value;
                WireEvents(_end);

                UpdateEdge();
            }
        }

        public Point LeftPosition { get; private set; }
        public Point RightPosition { get; private set; }

        public Point StartPosition
        {
            // Maps the left and right anchors back to whichever of Start or End sits on that side.
            get { return Start == Left ? LeftPosition : RightPosition; }
        }

        public Point EndPosition
        {
            get { return Start == Left ? RightPosition : LeftPosition; }
        }

        private MetaContainer Left
        {
            // Both Start and End must be set. End counts as left only when Start is right of it,
            // so with neither to the right of the other, Start is left.
            get { return Start.Position.IsRightOf(End.Position) ? End : Start; }
        }

        private MetaContainer Right
        {
            get { return Start.Position.IsRightOf(End.Position) ? Start : End; }
        }

        private double LeftArrowHeadSize
        {
            get
            {
                // Returns ArrowHeadSize when the arrow belonging to the left container has
                // non-empty bounds, otherwise 0. For example, if End is left and EndArrow is null,
                // the result is 0.
                if (Left == Start)
                {
                    if (StartArrow != null
                        && !StartArrow.Bounds.IsEmpty)
                    {
                        return ArrowHeadSize;
                    }

                    return 0;
                }

                if (Left == End
                    && EndArrow != null
                    && !EndArrow.Bounds.IsEmpty)
                {
                    return ArrowHeadSize;
                }

                return 0;
            }
        }

        private double RightArrowHeadSize
        {
            get
            {
                if (Right == Start)
                {
                    if (StartArrow != null
                        && !StartArrow.Bounds.IsEmpty)
                    {
                        return ArrowHeadSize;
                    }

                    return 0;
                }

                if (Right == End
                    && EndArrow != null
                    && !EndArrow.Bounds.IsEmpty)
                {
                    return ArrowHeadSize;
                }

                return 0;
            }
        }

        /// <summary>
        /// The named template parts (uxPath and the head icons) exist from this point, so a first
        /// update is attempted.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            UpdateEdge();
        }

        /// <summary>
        /// Clearing both through the setters detaches every event handler from the containers.
        /// </summary>
        public void Dispose()
        {
            Start = null;
            End = null;
        }

        private void WireEvents(MetaContainer container)
        {
            if (container == null)
            {
                return;
            }

            // The container's MetaViewer.Item must be non-null here.
            container.MetaViewer.Item.PropertyChanged += OnItemPropertyChanged;
            container.SizeChanged += OnElementLayoutUpdated;
            container.IsVisibleChanged += OnElementVisibilityChanged;
            // Syncs visibility at once, so an edge with only one side assigned stays collapsed.
            OnElementVisibilityChanged();
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only item Position changes move the edge; size changes arrive through SizeChanged.
            if (e.PropertyName.Equals("Position"))
            {
                OnElementLayoutUpdated(sender, e);
            }
        }

        private void UnWireEvents(MetaContainer container)
        {
            if (container == null)
            {
                return;
            }

            container.MetaViewer.Item.PropertyChanged -= OnItemPropertyChanged;
            container.SizeChanged -= OnElementLayoutUpdated;
            container.IsVisibleChanged -= OnElementVisibilityChanged;
        }

        private void OnElementVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnElementVisibilityChanged();
        }

        private void OnElementVisibilityChanged()
        {
            // A missing container counts as invisible, which collapses the edge.
            if (_start?.IsVisible == true && _end?.IsVisible == true)
            {
                Visibility = Visibility.Visible;
                PostUpdateEdge();
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }

        private void OnElementLayoutUpdated(object sender, EventArgs e)
        {
            PostUpdateEdge();
        }

        /// <summary>
        /// True while an update is queued but has not yet run.
        /// </summary>
        private bool _updateEdge;

        private void PostUpdateEdge()
        {
            // Repeated triggers before the queued update runs add nothing, so a burst of events
            // costs one redraw.
            if (_updateEdge)
            {
                return;
            }
            else
            {
                _updateEdge = true;
            }

            // Loaded priority runs after layout, so the container sizes and positions read in
            // UpdateEdge are current.
            Dispatcher.BeginInvoke(new Action(UpdateEdge), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void UpdateEdge()
        {
            try
            {
                if (VisualReference == null)
                {
                    throw new InvalidOperationException("MindMapEdge must have VisualReference!");
                }

                if (Start == null || End == null)
                {
                    return;
                }

                // From here, start and end mean the left and right containers, not Start and End.
                var start = Left;
                var end = Right;

                // Only proceed once the containers are loaded
                if (!start.IsLoaded || !end.IsLoaded)
                {
                    return;
                }

                // Compute end points based on the visual reference element (e.g. canvas)
                var startCorners = start.GetCornerCoordinates(VisualReference);
                var endCorners = end.GetCornerCoordinates(VisualReference);

                // If either container cannot report its corners, the previous geometry stays in
                // place.
                if (startCorners == null || endCorners == null)
                {
                    return;
                }

                // Left anchor: X of corner 1, and Y halfway between corners 1 and 2. For example,
                // corners 1 = (100, 20) and 2 = (100, 60) give (100, 40). The right anchor uses
                // corner 0's X instead.
                var startPoint = new Point(startCorners[1].X, startCorners[1].Y + (startCorners[2].Y - startCorners[1].Y) / 2);
                var endPoint = new Point(endCorners[0].X, endCorners[1].Y + (endCorners[2].Y - endCorners[1].Y) / 2);

                LeftPosition = startPoint;
                RightPosition = endPoint;

                // Each head size is halved. The renderer moves the left end right and the right
                // end left by those amounts, so with ArrowHeadSize 10 and both arrows set, the
                // curve is trimmed 5 px at each end.
                uxPath.Data = EdgeRenderer.CreateEdgeGeometry(startPoint, endPoint,
                    LeftArrowHeadSize / 2, RightArrowHeadSize / 2);

                // The heads go at the untrimmed anchors, covering the gap left by trimming.
                UpdateHeads(startPoint, endPoint);
            }
            finally
            {
                // Resetting the flag in finally lets later requests post again, even after the
                // VisualReference exception.
                _updateEdge = false;
            }
        }

        private void UpdateHeads(Point leftPoint, Point rightPoint)
        {
            // Each icon follows its own endpoint. The one on the left points along (-1, 0), a 180
            // degree rotation, and the one on the right along (1, 0), no rotation.
            if (Start == Left)
            {
                UpdateHead(uxStartIcon, leftPoint, new Vector(-1, 0));
                UpdateHead(uxEndIcon, rightPoint, new Vector(1, 0));
            }
            else
            {
                UpdateHead(uxEndIcon, leftPoint, new Vector(-1, 0));
                UpdateHead(uxStartIcon, rightPoint, new Vector(1, 0));
            }
        }

        private void UpdateHead(Path head, Point headPoint, Vector direction)
        {
            // The renderer rotates, then scales by ArrowHeadSize, then translates, so the head
            // geometry is drawn in local units around the anchor point.
            head.RenderTransform = new MatrixTransform(
                EdgeRenderer.GetArrowHeadTransformation(headPoint, direction, ArrowHeadSize));
        }
    }
}
