/*
 * Wraps one MetaViewer on the wall, binds it to its ContentItem and turns touch gestures into
 * changes of the item's position and scale factor, each gesture grouped into one HistoryManager
 * batch. Changes on the item come back through the instance OnItemPropertyChanged handler. They
 * update the container's Position, Center, visual state and icon area, either at once or through
 * an eased movement driven by GlobalTimer ticks. The visual state is chosen from the item's
 * semantic type. It drives pin visibility, the decorator sizes, the clipping geometries that cut a
 * pin-sized hole out of the icon area and border, and the corner coordinates reported to
 * listeners. The container also acts as a mind map node that passes collapse and visibility on to
 * its child nodes, and as a drop target for other viewers and for emoji reactions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Microsoft.Surface.Presentation.Input;
using Pinboard.DataModel;
using Pinboard.MindMap;
using Pinboard.Undo;
using Pinboard.Utilities;
using Pinboard.View.Viewer.Ink;
using InputFramework.MultiUserControls.Utilities;
using Pinboard.AppMenu.AllItemsWindow;
using System.Windows.Controls;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Size = System.Windows.Size;
using Thickness = System.Windows.Thickness;
using InputFramework.MultiUserControls.Controls;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation;
using PixelLab.Common;
using Pinboard.View.Viewer.Image;
using Pinboard.AppMenu.ImportPage;
using InputFramework.WPFDevices;
using Pinboard.View.Viewer.Text;

namespace Pinboard.View
{
    public partial class ViewerContainer : ISelectable, MindMap.IMindMapNode, IConnectable, ILandmarkable, IDroppingTarget
    {
        #region Fields

        /// <summary>
        /// The change callback recomputes the visual state from the new item's semantic type.
        /// Subscribing to the item's own PropertyChanged happens separately, in the CLR setter.
        /// </summary>
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
            "Item", typeof(ContentItem), typeof(ViewerContainer), new UIPropertyMetadata(null, OnItemPropertyChanged));

        /// <summary>
        /// Set by CreateIconAreaClippingGeometry; it is null while the viewer is in edit mode.
        /// </summary>
        public static readonly DependencyProperty IconAreaClippingPathGeometryProperty =
            DependencyProperty.Register("IconAreaClippingPathGeometry", typeof(Geometry), typeof(ViewerContainer),
                new PropertyMetadata(null));

        public static readonly DependencyProperty BorderClippingPathGeometryProperty = DependencyProperty.Register(
            "BorderClippingPathGeometry", typeof(Geometry), typeof(ViewerContainer), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to Normal. The change callback also raises the INotifyPropertyChanged event, so
        /// listeners bound that way see the new state as well.
        /// </summary>
        public static readonly DependencyProperty VisualStateProperty = DependencyProperty.Register(
            "VisualState", typeof(VisualStates), typeof(ViewerContainer), new PropertyMetadata(VisualStates.Normal, OnVisualStateChanged));

        /// <summary>
        /// The callback runs only when a different collection instance is assigned. Icons added to
        /// the existing collection do not trigger it.
        /// </summary>
        public static readonly DependencyProperty RightIconsProperty = DependencyProperty.Register(
            "RightIcons", typeof(ObservableCollection<IconBase>), typeof(ViewerContainer), new PropertyMetadata(null, OnRightIconsChanged));

        /// <summary>
        /// Read-only to callers; only UpdateIsIconAreaVisible writes it, through the private setter
        /// and this key.
        /// </summary>
        private static readonly DependencyPropertyKey IsIconAreaVisiblePropertyKey =
            DependencyProperty.RegisterReadOnly("IsIconAreaVisible", typeof(bool), typeof(ViewerContainer), new PropertyMetadata(false));

        public static readonly DependencyProperty IsIconAreaVisibleProperty = IsIconAreaVisiblePropertyKey.DependencyProperty;

        /// <summary>
        /// Its scale factor is read in OnContentSpaceTransformChanged to counter-scale landmark
        /// decorations.
        /// </summary>
        public static readonly DependencyProperty ContentSpaceTransformProperty = DependencyProperty.Register(
            "ContentSpaceTransform", typeof(Transform), typeof(ViewerContainer), new PropertyMetadata(null, OnContentSpaceTransformChanged));

        public delegate void IsReadyEvent(object sender, EventArgs e);

        public enum VisualStates
        {
            Normal = 0,
            Landmark = 1,
            Mindmap = 2,
        }

        public event IsReadyEvent IsReadyNow;

        public event ViewerOverEvent ViewerOver;

        public event ViewerOffEvent ViewerOff;

        public event ViewerDroppedEvent ViewerDropped;

        /// <summary>
        /// Length of the eased scale animation in OnScaleFactorChanged.
        /// </summary>
        private static readonly TimeSpan AnimationDuration = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Divides the inverse content scale in OnContentSpaceTransformChanged; with a value of 1
        /// the inverse is used unchanged.
        /// </summary>
        private const double SCALE_REDUCTION_FACTOR = 1;

        /// <summary>
        /// When true, the next Item.Position change is eased in over timer ticks instead of applied
        /// at once. OnTranslateClockElapsed clears it once the target is reached.
        /// </summary>
        private bool _animatePositionForOnce;

        /// <summary>
        /// Counts running position animations. Access it through NumberOfCurrentAnimations so that
        /// reaching zero raises IsReadyNow.
        /// </summary>
        private int _numberOfCurrentAnimations;

        /// <summary>
        /// Set in OnManipulationStarting and cleared in OnManipulationCompleted. While non-null,
        /// delta handling is active and a history batch is open for this user; OnTouchDown refuses
        /// new manipulation while it is set.
        /// </summary>
        private InteractingUser _manipulatingUser;

        /// <summary>
        /// Created in the constructor and read only by TryToSetPinsVisible, where an empty list
        /// resets the pin to the Ready state.
        /// </summary>
        private readonly List<Pin> _connectedPins;

        /// <summary>
        /// Backing field for ParentNode. Its setter also maintains the parent's ChildNodes
        /// collection.
        /// </summary>
        private MindMap.IMindMapNode _parentNode;

        /// <summary>
        /// Supplied by the creator and invoked by TrySetLandmarkParent with a wall position and
        /// this container's item.
        /// </summary>
        private Action<Point, ContentItem> _trySetLandmarkParent;

        /// <summary>
        /// Null until first set or read; the getter then falls back to the current Position.
        /// </summary>
        private Point? _previousPosition;

        private WallView _wall;

        /// <summary>
        /// Position of the first manipulator relative to this container, sent with the
        /// transformation events. It is null when the manipulation has no manipulators.
        /// </summary>
        private Point? _lastManipulatorPosition;

        /// <summary>
        /// Lower bound for the landmark counter-scale. It is updated from
        /// PageManager.TargetScaleFactor only while overview mode is enabled.
        /// </summary>
        private double _minScaleFactor = 1;

        /// <summary>
        /// Filled by child nodes through their ParentNode setter; it is also the set that collapse
        /// and visibility changes walk.
        /// </summary>
        public ObservableCollection<Pinboard.MindMap.IMindMapNode> ChildNodes { get; } = new ObservableCollection<Pinboard.MindMap.IMindMapNode>();
        /// <summary>
        /// Its RequiredSpaceY is reset to -1 whenever this node leaves a parent.
        /// </summary>
        public MindMapNodeProperties MindMapProperties { get; } = new MindMapNodeProperties();

        #endregion

        #region Constructors

        /// <summary>
        /// The order matters here. InitializeComponent must run first because the named ux elements
        /// are used right after. Wall is set before any SetZIndex call. Item is taken from the
        /// viewer so that its PropertyChanged subscription exists before Position and Center are
        /// copied from it. The viewer also gets a back reference to this container as its
        /// MetaContainer.
        /// </summary>
        public ViewerContainer(MetaViewer viewer, Action<Point, ContentItem> trySetLandmarkParent, WallView wall)
        {
            InitializeComponent();
            Wall = wall;
            Pin.Connectable = this;
            MetaViewer = viewer;
            Item = viewer.Item;
            MetaViewer.MetaContainer = this;
            _trySetLandmarkParent = trySetLandmarkParent;

            // Reactions on their own are enough to show the icon area, so changes to them refresh
            // the visibility.
            Item.ReactionsCollectionChanged += (_, __) => UpdateIsIconAreaVisible();

            // Copied rather than bound, so the container's Position can lag behind Item.Position
            // while an eased move is running.
            Position = new Point(Item.Position.X, Item.Position.Y);
            // Center is half the item's size; for example, a 200 by 100 item gets a center of
            // (100, 50).
            Center = new Point(Item.Width / 2, Item.Height / 2);
            // A manipulated container is re-layered by the wall so that it sits above its
            // neighbours.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName.Equals("IsBeingManipulated"))
                {
                    Wall?.SetZIndex(this);
                }
            };

            (MetaViewer.Parent as Panel)?.Children.Clear();
            // The Clear call just above empties the whole Panel that currently holds the viewer,
            // not just the viewer itself, so that the viewer has no parent when it is placed here.
            uxPlaceholder.Children.Add(MetaViewer);

            // Freeze changes affect pin visibility, and edit changes affect manipulation and
            // clipping. Loaded does the first clip and scale setup once the layout has sizes.
            viewer.FreezeTransformationStateChanged += OnViewerFreezeTransformationStateChanged;
            viewer.EditModeChanged += OnViewerEditStateChanged;
            viewer.Loaded += OnLoaded;
            ScaleFactorChanged += OnScaleFactorChanged;
            ViewerDropped += OnViewerDropped;
            // The decorator sizes feed both the connection lines drawn on the twine canvas and the
            // clipping geometry, so every size or visibility change on them refreshes both.
            uxMindMapVisualLeft.SizeChanged += (_, __) => OnDecoratorSizeChanged();
            uxMindMapVisualRight.SizeChanged += (_, __) => OnDecoratorSizeChanged();
            uxMindMapVisualRight.IsVisibleChanged += (_, __) => OnDecoratorSizeChanged();
            uxLandmarkVisualLeft.SizeChanged += (_, __) => OnDecoratorSizeChanged();
            uxLandmarkVisualRight.SizeChanged += (_, __) => OnDecoratorSizeChanged();
            uxLandmarkVisualRight.IsVisibleChanged += (_, __) => OnDecoratorSizeChanged();

            // Only items with a source get right-hand icons. Other items keep RightIcons null, so
            // for them only reactions can make the icon area visible.
            if (Item is ContentSourceItem contentSourceItem)
            {
                var rightIcons = new ObservableCollection<IconBase>();
                var openSourceCmd = new DelegateCommand();
                openSourceCmd.CanExecuteTargets += _ => true;
                openSourceCmd.ExecuteTargets += _ =>
                {
                    // An empty or blank source does nothing.
                    if (contentSourceItem.Source.IsNullOrWhiteSpace())
                    {
                        return;
                    }

                    // Only absolute http or https URIs are opened. A relative path or a file URI,
                    // for example, is logged as a warning and ignored.
                    if (!Uri.TryCreate(contentSourceItem.Source, UriKind.Absolute, out var sourceUri) ||
                        (sourceUri.Scheme != Uri.UriSchemeHttp && sourceUri.Scheme != Uri.UriSchemeHttps))
                    {
                        Trace.TraceWarning($"Failed to open {contentSourceItem.Source} because it is not a web link");
                        return;
                    }

                    try
                    {
                        // UseShellExecute hands the URL to the operating system's default handler.
                        // Any exception is logged rather than passed on.
                        Process.Start(new ProcessStartInfo(sourceUri.AbsoluteUri) {UseShellExecute = true});
                    }
                    catch (Exception e)
                    {
                        Trace.TraceWarning($"Failed to open {contentSourceItem.Source} because of {e}");
                    }
                };
                // The icon is shown only while the source is non-empty, and its tooltip shows that
                // source; both checks test the item given to them, not the one captured here.
                var followLink = new IconCommand
                {
                    Item = Item,
                    Command = openSourceCmd,
                    VisibilityCheck = item => item is ContentSourceItem {Source: {Length: > 0}},
                    GetToolTip = item => item is ContentSourceItem {Source.Length: > 0} contentSourceItem2 ? contentSourceItem2.Source : "",
                    Icon = IconSet.FollowLink,
                };
                // A change in this icon's visibility can change whether the icon area is shown at
                // all.
                followLink.IsVisibleChanged += (_, __) => UpdateIsIconAreaVisible();
                rightIcons.Add(followLink);
                // Ink items also get a sync icon, shown only while the ink item is live.
                // OnIconPropertyChanged watches its Visibility.
                if (Item is InkItem)
                {
                    var openLive = new IconState
                    {
                        Item = Item,
                        VisibilityCheck = item => item is InkItem inkItem && inkItem.IsLive,
                        Icon = IconSet.Sync,
                    };

                    openLive.PropertyChanged += OnIconPropertyChanged;

                    rightIcons.Add(openLive);
                }

                // Assigning the collection raises OnRightIconsChanged, which computes
                // IsIconAreaVisible for the first time.
                RightIcons = rightIcons;
            }

            if (Item is ItemStack)
            {
                // icons are already in the correct position so there is no need to apply the correction
                uxIconAreaCorrectionTransform.X = uxIconAreaCorrectionTransform.Y = 0;
            }

            // An unfrozen viewer starts with its pin ready for connecting.
            if (!viewer.FreezeTransformation)
            {
                Pin.PermanentState = Pin.PinState.Ready;
            }

            _connectedPins = new List<Pin>();
            // Must run after _connectedPins is created, because the Ready reset in
            // TryToSetPinsVisible checks that list.
            TryToSetPinsVisible();
            // The icon row height decides both the vertical correction offset and the pin hole in
            // the clip.
            uxIconAreaRoot.SizeChanged += OnIconAreaRootSizeChanged;

            IsReadyNow += OnIsReadyNow;
            // Hull changes bubbling up from an image presenter change the shape outline, so the
            // clipping is rebuilt.
            AddHandler(Pinboard.View.Viewer.ImagePresenter.HullChangedEvent, new RoutedEventHandler(OnHullChanged));
        }
        #endregion

        #region Properties

        /// <summary>
        /// The setter dereferences the value, so it must not be null; it subscribes the instance
        /// OnItemPropertyChanged before storing the item.
        /// </summary>
        public ContentItem Item
        {
            get { return (ContentItem)GetValue(ItemProperty); }
            set
            {
                value.PropertyChanged += OnItemPropertyChanged;
                SetValue(ItemProperty, value);
            }
        }

        /// <summary>
        /// Dependency property callback, separate from the instance OnItemPropertyChanged overload
        /// that handles the item's own property changes.
        /// </summary>
        private static void OnItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ViewerContainer viewerContainer)
            {
                return;
            }

            viewerContainer.UpdateSemanticType();
        }

        public Geometry IconAreaClippingPathGeometry
        {
            get { return (Geometry)GetValue(IconAreaClippingPathGeometryProperty); }
            set { SetValue(IconAreaClippingPathGeometryProperty, value); }
        }

        public Geometry BorderClippingPathGeometry
        {
            get { return (Geometry)GetValue(BorderClippingPathGeometryProperty); }
            set { SetValue(BorderClippingPathGeometryProperty, value); }
        }

        public VisualStates VisualState
        {
            get { return (VisualStates)GetValue(VisualStateProperty); }
            set { SetValue(VisualStateProperty, value); }
        }

        private static void OnVisualStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ViewerContainer viewer)
            {
                viewer.OnPropertyChanged("VisualState");
            }
        }

        public ObservableCollection<IconBase> RightIcons
        {
            get { return (ObservableCollection<IconBase>)GetValue(RightIconsProperty); }
            set { SetValue(RightIconsProperty, value); }
        }

        private static void OnRightIconsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ViewerContainer)d).UpdateIsIconAreaVisible();
        }

        public bool IsIconAreaVisible
        {
            get { return (bool)GetValue(IsIconAreaVisibleProperty); }
            private set { SetValue(IsIconAreaVisiblePropertyKey, value); }
        }

        /// <summary>
        /// Operator precedence makes this true when RightIcons has at least one icon whose
        /// VisibilityCheck returns true, or when the item has reactions. With no icons and two
        /// reactions, for example, the result is true. An icon with no VisibilityCheck counts as
        /// invisible.
        /// </summary>
        private void UpdateIsIconAreaVisible()
        {
            IsIconAreaVisible = RightIcons?.Count > 0 && RightIcons.Any(icon => icon.VisibilityCheck?.Invoke(icon.Item) ?? false) || Item?.Reactions.Count > 0;
            // Needs to be executed after the layout update.
            Dispatcher.InvokeAsync(UpdateClippingGeometry, DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// In the landmark state, this counter-scales uxInvariantViewScale by the inverse of the
        /// content scale, so that landmark decorations keep their on-screen size. The center is the
        /// middle of the group border horizontally and the bottom of the landmark decoration
        /// vertically. With a content scale of 0.5 and a minimum of 1, the inverse 2 is applied.
        /// With a content scale of 2, the inverse 0.5 is below the minimum, and the scale is reset
        /// to 1 instead. The scale is read from the property, not from the event args, so this can
        /// be called directly with empty args.
        /// </summary>
        private static void OnContentSpaceTransformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ViewerContainer viewer)
            {
                return;
            }

            var scaleFactor = viewer.ContentSpaceTransform.GetScaleFactor();
            if (viewer.VisualState == VisualStates.Landmark &&
                scaleFactor.IsValidNumberAndNotZero() &&
                1 / scaleFactor / SCALE_REDUCTION_FACTOR >= viewer._minScaleFactor)
            {
                viewer.uxInvariantViewScale.CenterX = viewer.uxContainerGroupBorder.ActualWidth / 2;
                viewer.uxInvariantViewScale.CenterY = viewer.uxContainerGroupBorder.ActualHeight + viewer.uxLandmarkVisualBottom.ActualHeight - viewer.uxContainerGroupBorder.BorderThickness.Bottom;
                viewer.uxInvariantViewScale.ScaleX = viewer.uxInvariantViewScale.ScaleY = 1 / scaleFactor / SCALE_REDUCTION_FACTOR;
                viewer.TryRaiseCornerCoordinatesChanged();
            }
            else if (!viewer.uxInvariantViewScale.ScaleX.IsOne() ||
                     !viewer.uxInvariantViewScale.CenterY.IsOne())
            {
                viewer.uxInvariantViewScale.ScaleX = viewer.uxInvariantViewScale.ScaleY = 1;
                viewer.TryRaiseCornerCoordinatesChanged();
            }
        }

        public Transform ContentSpaceTransform
        {
            get { return (Transform)GetValue(ContentSpaceTransformProperty); }
            set { SetValue(ContentSpaceTransformProperty, value); }
        }

        /// <summary>
        /// Moves the PageManager subscription from the old wall to the new one, so that only the
        /// current wall's target scale is tracked.
        /// </summary>
        public WallView Wall
        {
            get { return _wall; }
            set
            {
                if (_wall?.PageManager != null)
                {
                    _wall.PageManager.PropertyChanged -= OnPageManagerPropertyChanged;
                }

                _wall = value;

                if (_wall?.PageManager != null)
                {
                    _wall.PageManager.PropertyChanged += OnPageManagerPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Tracks the target scale only while overview mode is on; in other modes _minScaleFactor
        /// keeps its last value.
        /// </summary>
        private void OnPageManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not PageManager pageManager)
            {
                return;
            }

            PageManager vm = pageManager;
            if (e.PropertyName.Equals(nameof(PageManager.TargetScaleFactor)) && vm.OverviewModeEnabled)
            {
                _minScaleFactor = vm.TargetScaleFactor;
            }
        }

        public IPinControl PinControl => Pin;

        public bool ScaleAnimated { get; set; }

        public bool AnimatePositionForOnce
        {
            set { _animatePositionForOnce = value; }
        }

        /// <summary>
        /// Reference to top right pin.
        /// </summary>
        private Pin Pin
        {
            get { return uxPinUp; }
        }

        public bool IsManipulationActive => _manipulatingUser != null;

        public bool IsCurrentlyAnimated => NumberOfCurrentAnimations != 0;

        /// <summary>
        /// The setter raises IsReadyNow whenever the stored count is zero, and only then clamps
        /// negatives. For example, going from 1 to 0 raises the event, while going from 0 to -1
        /// does not raise it and stores 0.
        /// </summary>
        private int NumberOfCurrentAnimations
        {
            get { return _numberOfCurrentAnimations; }
            set
            {
                _numberOfCurrentAnimations = value;
                if (!IsCurrentlyAnimated)
                {
                    RaiseIsReadyNowEvent();
                }

                if (_numberOfCurrentAnimations < 0)
                {
                    _numberOfCurrentAnimations = 0;
                }
            }
        }

        /// <summary>
        /// Leaving a parent removes this node from that parent's children and resets RequiredSpaceY
        /// on both nodes to -1. The node is then added to the new parent's children unless it is
        /// already there, which prevents duplicates. Assigning the same parent again removes the
        /// node and re-adds it at the end of the collection.
        /// </summary>
        public MindMap.IMindMapNode ParentNode
        {
            get { return _parentNode; }
            set
            {
                if (_parentNode != null)
                {
                    _parentNode.ChildNodes.Remove(this);
                    _parentNode.MindMapProperties.RequiredSpaceY = -1;
                    MindMapProperties.RequiredSpaceY = -1;
                }

                _parentNode = value;
                OnPropertyChanged("ParentNode");

                if (_parentNode != null && !_parentNode.ChildNodes.Contains(this))
                {
                    _parentNode.ChildNodes.Add(this);
                }
            }
        }

        /// <summary>
        /// Hides or shows only the children on the left, using their IsNodeVisible, which recurses
        /// into their own children. The state is stored on the item. The current Position is
        /// recorded as PreviousPosition.
        /// </summary>
        public bool LeftChildNodesCollapsed
        {
            get { return Item.LeftChildNodesCollapsed; }
            set
            {
                foreach (var child in ChildNodes.Where(child => child.IsLeftOf(this)))
                {
                    child.IsNodeVisible = !value;
                }

                Item.LeftChildNodesCollapsed = value;
                PreviousPosition = Position;
                OnPropertyChanged("LeftChildNodesCollapsed");
            }
        }

        /// <summary>
        /// Mirror of LeftChildNodesCollapsed for children on the right.
        /// </summary>
        public bool RightChildNodesCollapsed
        {
            get { return Item.RightChildNodesCollapsed; }
            set
            {
                foreach (var child in ChildNodes.Where(child => child.IsRightOf(this)))
                {
                    child.IsNodeVisible = !value;
                }

                Item.RightChildNodesCollapsed = value;
                PreviousPosition = Position;
                OnPropertyChanged("RightChildNodesCollapsed");
            }
        }

        /// <summary>
        /// Hiding always goes down both sides. Showing reaches only the sides that are not
        /// collapsed. For example, with the right side collapsed, making this node visible shows
        /// its left children and leaves its right children hidden.
        /// </summary>
        public bool IsNodeVisible
        {
            get { return Item.IsVisible; }
            set
            {
                if (!value || !RightChildNodesCollapsed)
                {
                    foreach (var child in ChildNodes.Where(child => child.IsRightOf(this)))
                    {
                        child.IsNodeVisible = value;
                    }
                }

                if (!value || !LeftChildNodesCollapsed)
                {
                    foreach (var child in ChildNodes.Where(child => child.IsLeftOf(this)))
                    {
                        child.IsNodeVisible = value;
                    }
                }

                Item.IsVisible = value;
            }
        }

        /// <summary>
        /// The mind map interface works on the model position, which can differ from the
        /// container's Position while an eased move is running.
        /// </summary>
        Point MindMap.IMindMapNode.Position
        {
            get { return Item.Position; }
            set
            {
                Item.Position =
                    value;
            }
        }

        public Point PreviousPosition
        {
            get { return _previousPosition ??= Position; }
            set
            {
                _previousPosition = value;
            }
        }

        public Rect Bounds => Item.ItemBounds;

        /// <summary>
        /// Landmarks and items in edit mode cannot take connections.
        /// </summary>
        public bool CanBeConnected => !SemanticTypes.IsLandmarkItem(Item) && !Item.EditMode;

        bool ISelectable.IsHitTestVisible
        {
            get { return IsHitTestVisible; }
            set { IsHitTestVisible = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Maps a wall point into this container and tests it against the item's scaled size, with
        /// the edges excluded. For example, with a width of 100 and a ScaleFactor of 2, x must lie
        /// strictly between 0 and 200. A null Item throws.
        /// </summary>
        public bool PointInside(Point p)
        {
            if (Item == null)
            {
                throw new Exception("Cannot check point, Item is null");
            }

            p = Wall.TranslatePoint(p, this);
            return 0 < p.X && 0 + Item.Width * Item.ScaleFactor > p.X && 0 < p.Y && 0 + Item.Height * Item.ScaleFactor > p.Y;
        }

        private void OnHullChanged(object sender, RoutedEventArgs args)
        {
            UpdateClippingGeometry();
        }

        public void UpdateClippingGeometry()
        {
            IconAreaClippingPathGeometry = CreateIconAreaClippingGeometry();
            BorderClippingPathGeometry = CreateBorderClippingPathGeometry();
            TryRaiseCornerCoordinatesChanged();
        }

        /// <summary>
        /// Listeners are told only once the control is loaded and has a non-zero size, so they
        /// never get corners from an unmeasured layout.
        /// </summary>
        private void TryRaiseCornerCoordinatesChanged()
        {
            if (IsLoaded && ActualHeight != 0 && ActualWidth != 0)
            {
                CornerCoordinatesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CornerCoordinatesChanged;

        /// <summary>
        /// Forces a layout pass if the control is not yet measured. Shapes with no semantic type in
        /// an InkViewer return the convex hull once it is available. Otherwise the control's
        /// rectangle is used, falling back to the item size. It is shrunk by the group border and,
        /// when the viewer is not grouped and the icon area is hidden, by half the icon row height
        /// at the top. It is then grown by the mind map and landmark decorators and scaled. An
        /// InvalidOperationException during this yields null.
        /// </summary>
        public override List<Point> GetCornerCoordinates(UIElement relativeTo)
        {
            try
            {
                if (!IsLoaded || ActualHeight == 0 || ActualWidth == 0)
                {
                    UpdateLayout();
                }

                if (Item.IsShape && string.IsNullOrWhiteSpace(Item.SemanticType))
                {
                    if (MetaViewer is InkViewer inkViewer)
                    {
                        // Returns null while not loaded
                        var hullPoints = inkViewer.uxImagePresenter.GetConvexHullPoints(relativeTo)?.ToList();
                        if (hullPoints != null)
                        {
                            return hullPoints;
                        }
                    }
                }

                var rect = new Rect(new Size(ActualWidth != 0 ? ActualWidth : Item.Width, ActualHeight != 0 ? ActualHeight : Item.Height));
                // Example: with a border of 2, an icon row 20 high, an ungrouped viewer and a
                // hidden icon area, the top shrinks by 2 + 10 = 12.
                var topMargin = MetaViewer.Grouped || IsIconAreaVisible ? 0 : uxIconAreaRoot.ActualHeight / 2;
                var groupBorderOffset = MetaViewer.Grouped ? new Thickness() : uxContainerGroupBorder.BorderThickness;
                rect = rect.Shrink(new Thickness(groupBorderOffset.Left, groupBorderOffset.Top + topMargin, groupBorderOffset.Right, groupBorderOffset.Bottom));
                // Unmeasured decorators can report NaN widths, so invalid values count as zero.
                rect = rect.Enlarge(new Thickness(uxMindMapVisualLeft.ActualWidth.IfNotValidDefaultTo(0), 0, uxMindMapVisualRight.ActualWidth.IfNotValidDefaultTo(0), 0));
                rect = rect.Enlarge(new Thickness(uxLandmarkVisualLeft.ActualWidth.IfNotValidDefaultTo(0), 0, uxLandmarkVisualRight.ActualWidth.IfNotValidDefaultTo(0), uxLandmarkVisualBottom.ActualHeight.IfNotValidDefaultTo(0)));
                // Applies the landmark counter-scale so that the reported corners match what is
                // drawn.
                rect.Transform(uxInvariantViewScale.Value);
                return TransformToVisual(relativeTo).TransformBounds(rect).GetCornerPoints();
            }
            catch (InvalidOperationException e)
            {
                Trace.TraceWarning($"Failed to calculate corner coordinates because of {e}");
                return null;
            }
        }

        /// <summary>
        /// The over, off and dropped events all pass the same pair: the touch device and the viewer
        /// being dragged.
        /// </summary>
        public void RaiseViewerOverEvent(WPFTouchPointDevice device, MetaViewer droppedElement)
        {
            var projection = new DroppedViewerEventArgs {MetaViewer = droppedElement, Device = device};
            ViewerOver?.Invoke(this, projection);
        }

        public void RaiseViewerOffEvent(WPFTouchPointDevice device, MetaViewer droppedElement)
        {
            var projection = new DroppedViewerEventArgs {MetaViewer = droppedElement, Device = device};
            ViewerOff?.Invoke(this, projection);
        }

        public void RaiseViewerDroppedEvent(WPFTouchPointDevice device, MetaViewer droppedElement)
        {
            var projection = new DroppedViewerEventArgs {MetaViewer = droppedElement, Device = device};
            ViewerDropped?.Invoke(this, projection);
        }

        /// <summary>
        /// Delegates to the callback given to the constructor, passing this container's item.
        /// </summary>
        public void TrySetLandmarkParent(Point interactionPosition)
        {
            _trySetLandmarkParent(interactionPosition, Item);
        }

        /// <summary>
        /// A read-only wall cancels the gesture. Only the first start records the user and opens a
        /// history batch, so later starts within the same gesture do not open nested batches.
        /// Rotation is excluded; only translation and scale are allowed.
        /// </summary>
        protected override void OnManipulationStarting(ManipulationStartingEventArgs e)
        {
            if (WallView.GetIsReadOnly(this))
            {
                e.Cancel();
                return;
            }

            if (_manipulatingUser == null)
            {
                _manipulatingUser = UserContext.CurrentUser;
                HistoryManager.Instance.BeginBatch(_manipulatingUser);
            }

            e.ManipulationContainer = (IInputElement)VisualParent;
            e.Mode = ManipulationModes.Translate | ManipulationModes.Scale;
            e.Handled = true;
        }

        protected override void OnManipulationStarted(ManipulationStartedEventArgs e)
        {
            if (_manipulatingUser != null)
            {
                // Dragging a landmark detaches it from its parent; a drop can attach it again
                // through TrySetLandmarkParent.
                if (Item.Parent != null && SemanticTypes.IsLandmarkItem(Item)) // Delete landmarks parent when manipulation starts
                {
                    Item.Parent = null;
                }

                _lastManipulatorPosition = e.Manipulators.FirstOrDefault()?.GetPosition(this);
                MetaContainerTransformationRoutedEvents.RaiseTransformationStartingEvent(this, new List<MetaContainer> {this}, _lastManipulatorPosition);
            }
        }

        /// <summary>
        /// Builds one matrix in this order: the current scale, the delta scale about the gesture
        /// origin in uxContainer coordinates, the current translation, the placeholder's offset
        /// inside the border, and the delta translation. Mapping the placeholder's center through
        /// it gives the item's new position. Only the X component of the delta scale changes
        /// ScaleFactor; for example, a delta of 1.1 on a ScaleFactor of 1 gives 1.1.
        /// </summary>
        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            if (_manipulatingUser != null)
            {
                var translateTransform = uxTranslateTransformGroup.Value;
                var totalTransform = MatrixHelper.ExtractTranslationMatrix(((MatrixTransform)uxPlaceholder.TransformToAncestor(uxContainerGroupBorder)).Value);
                var scaleTransform = uxScaleTransformGroup.Value;
                var point = ((UIElement)e.ManipulationContainer).TranslatePoint(e.ManipulationOrigin, uxContainer);
                var scaleComposite = new Matrix();
                scaleComposite.ScaleAt(e.DeltaManipulation.Scale.X, e.DeltaManipulation.Scale.Y, point.X, point.Y);
                var transl = new Matrix(1, 0, 0, 1, e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);
                var transformMatrix = scaleTransform * scaleComposite * translateTransform * totalTransform * transl;
                var newCenter = new Point(uxPlaceholder.ActualWidth / 2, uxPlaceholder.ActualHeight / 2);
                Point newPoint = transformMatrix.Transform(newCenter);

                if (Item is ItemStack)
                {
                    newPoint.Y -= 6;
                }

                Item.ScaleFactor *= e.DeltaManipulation.Scale.X;
                Item.Position = newPoint;
                _lastManipulatorPosition = e.Manipulators.FirstOrDefault()?.GetPosition(this);
                MetaContainerTransformationRoutedEvents.RaiseTransformationChangedEvent(this, new List<MetaContainer> {this}, _lastManipulatorPosition);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Closes the history batch opened in OnManipulationStarting and clears the user, so the
        /// next touch can start a new gesture.
        /// </summary>
        protected override void OnManipulationCompleted(ManipulationCompletedEventArgs e)
        {
            if (_manipulatingUser != null)
            {
                MetaContainerTransformationRoutedEvents.RaiseTransformationCompletedEvent(this, new List<MetaContainer> {this}, _lastManipulatorPosition);
                HistoryManager.Instance.EndBatch(_manipulatingUser);
                _manipulatingUser = null;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Enables manipulation and captures the touch only when no gesture is running, the item is
        /// not being edited, no position animation is active and the touch counts as independent.
        /// Otherwise manipulation is disabled, unless a manipulation is already in progress on this
        /// element, so that a running gesture is not cut off.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            if (_manipulatingUser == null && !Item.EditMode && !IsCurrentlyAnimated && this.IsIndependentTouchInteraction(e))
            {
                IsManipulationEnabled = true;
                e.Handled = true;
                e.TouchDevice.Capture(this);
            }
            else if (!Manipulation.IsManipulationActive(this))
            {
                IsManipulationEnabled = false;
            }
        }

        /// <summary>
        /// Clipping and icon visibility need measured sizes, so they are first computed here rather
        /// than in the constructor.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateClippingGeometry();
            UpdateIsIconAreaVisible();
            // This should only update uxInvariantViewScale.
            OnContentSpaceTransformChanged(this, new DependencyPropertyChangedEventArgs());
            if (!MetaViewer.EditMode)
            {
                IsManipulationEnabled = true;
            }
        }

        private void OnIconAreaRootSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The note starts at the pin's centre, half down the icon row, so the container moves up by that half.
            if (!(Item is ItemStack))
            {
                uxIconAreaCorrectionTransform.Y = -uxIconAreaRoot.ActualHeight / 2;
            }
            // The pin hole in the clip depends on the icon row height, so the clip is rebuilt on
            // every size change.
            UpdateClippingGeometry();
        }

        /// <summary>
        /// Freezing or unfreezing the viewer changes whether the pin is shown.
        /// </summary>
        private void OnViewerFreezeTransformationStateChanged(object sender, EventArgs e)
        {
            TryToSetPinsVisible();
        }

        /// <summary>
        /// Entering edit mode turns off manipulation and removes both clips. Leaving it rebuilds
        /// the clips and turns manipulation back on.
        /// </summary>
        private void OnViewerEditStateChanged(object sender, EventArgs e)
        {
            Wall?.SetZIndex(this);
            if (MetaViewer.EditMode)
            {
                IsManipulationEnabled = false;
                IconAreaClippingPathGeometry = null;
                BorderClippingPathGeometry = null;
            }
            else
            {
                UpdateClippingGeometry();
                IsManipulationEnabled = true;
            }
        }

        /// <summary>
        /// A rectangle half a unit larger than the icon area on each side, minus an ellipse the
        /// size of the pin. The ellipse sits at the pin's x and the vertical middle of the icon
        /// row. For example, with a 300 by 20 area and a 16 by 16 pin at x 280, this gives the
        /// rectangle (-0.5, -0.5, 301, 21) minus an ellipse at (280, 10) with radii of 8.
        /// </summary>
        private Geometry CreateIconAreaClippingGeometry()
        {
            if (MetaViewer.EditMode)
            {
                return null;
            }

            var rect = new RectangleGeometry(new Rect(new Point(-0.5, -0.5), new Size(uxIconAreaRoot.ActualWidth + 1, uxIconAreaRoot.ActualHeight + 1)));
            var center = Pin.GetCenter(uxIconAreaRoot);
            var ellipse = new EllipseGeometry(new Point(center.X, uxIconAreaRoot.ActualHeight / 2), Pin.Width / 2, Pin.Height / 2);
            return Geometry.Combine(rect, ellipse, GeometryCombineMode.Exclude, new TranslateTransform());
        }

        /// <summary>
        /// Returns null until the border is loaded, and in edit mode. Shapes with no semantic type
        /// use their corner polygon joined with both icon panels, with no pin hole. Any other item
        /// uses the border rectangle, grown by the decorators of the current visual state, minus
        /// the pin ellipse mapped into border coordinates.
        /// </summary>
        private Geometry CreateBorderClippingPathGeometry()
        {
            if (uxContainerGroupBorder.IsLoaded && !MetaViewer.EditMode)
            {
                if (Item.IsShape && string.IsNullOrWhiteSpace(Item.SemanticType))
                {
                    var cornerPoints = GetCornerCoordinates(uxContainerGroupBorder);
                    if (cornerPoints != null)
                    {
                        var geometry = cornerPoints.ToGeometry();
                        var icon = new GeometryGroup();
                        icon.Children.Add(new RectangleGeometry(uxLeftIconPanel.TransformToVisual(uxContainerGroupBorder).TransformBounds(new Rect(new Size(uxLeftIconPanel.ActualWidth, uxLeftIconPanel.ActualHeight)))));
                        icon.Children.Add(new RectangleGeometry(uxRightIconPanel.TransformToVisual(uxContainerGroupBorder).TransformBounds(new Rect(new Size(uxRightIconPanel.ActualWidth, uxRightIconPanel.ActualHeight)))));
                        return Geometry.Combine(geometry, icon, GeometryCombineMode.Union, Transform.Identity);
                    }
                }

                var margin = new Thickness();
                switch (VisualState)
                {
                    case VisualStates.Landmark:
                        margin = new Thickness(uxLandmarkVisualLeft.ActualWidth, 0, uxLandmarkVisualRight.ActualWidth, uxLandmarkVisualBottom.ActualHeight);
                        break;
                    case VisualStates.Mindmap:
                        margin = new Thickness(uxMindMapVisualLeft.ActualWidth, 0, uxMindMapVisualRight.ActualWidth, 0);
                        break;
                }

                var rect = new RectangleGeometry(new Rect(new Point(-0.5 - margin.Left, -0.5 - margin.Top), new Size(uxContainerGroupBorder.ActualWidth + margin.Left + margin.Right + 1, uxContainerGroupBorder.ActualHeight + margin.Top + margin.Bottom + 1)));
                var center = uxIconAreaRoot.TranslatePoint(new Point(Pin.GetCenter(uxIconAreaRoot).X, uxIconAreaRoot.ActualHeight / 2), uxContainerGroupBorder);
                var ellipse = new EllipseGeometry(center, Pin.Width / 2, Pin.Height / 2);
                return Geometry.Combine(rect, ellipse, GeometryCombineMode.Exclude, Transform.Identity);
            }

            return null;
        }

        /// <summary>
        /// The checks run in order. A landmark always hides its pin. An unfrozen viewer shows the
        /// pin and resets it to Ready when no pins are connected. A frozen viewer hides its pin
        /// only in edit mode, and otherwise leaves its visibility unchanged.
        /// </summary>
        private void TryToSetPinsVisible()
        {
            if (SemanticTypes.IsLandmarkItem(Item))
            {
                // Landmarks should not be connected and never visible
                Pin.Visibility = Visibility.Collapsed;
            }
            else if (!MetaViewer.FreezeTransformation)
            {
                uxPinCanvas.Visibility = Visibility.Visible;
                Pin.Visibility = Visibility.Visible;

                if (_connectedPins?.Count == 0)
                {
                    Pin.PermanentState = Pin.PinState.Ready;
                }
            }
            else if (MetaViewer.EditMode)
            {
                Pin.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Position changes are applied at once, unless a one-off eased move was requested. In that
        /// case the animation count is increased and OnTranslateClockElapsed is hooked to the
        /// global timer.
        /// </summary>
        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(Item.Position):
                {
                    if (!_animatePositionForOnce)
                    {
                        Position = new Point(Item.Position.X, Item.Position.Y);
                        OnPropertyChanged("Position");
                    }
                    else
                    {
                        NumberOfCurrentAnimations++;
                        GlobalTimer.Instance.TimerTick += OnTranslateClockElapsed;
                    }

                    break;
                }
                case nameof(Item.Width):
                case nameof(Item.Height):
                    // Only the center is recomputed from a size change; the position is not
                    // affected.
                    Center = new Point(Item.Width / 2, Item.Height / 2);
                    break;
                case nameof(Item.SemanticType):
                    UpdateSemanticType();
                    break;
                case nameof(ContentSourceItem.Source):
                    UpdateIsIconAreaVisible(); // If the source is changed, the 'follow link' icon may need to be shown/hidden
                    break;
                case nameof(Item.IsVisible):
                    // Forwards the model's visibility as the mind map property name that bindings
                    // use.
                    OnPropertyChanged("IsNodeVisible");
                    break;
            }
        }

        /// <summary>
        /// Only changes in visibility can affect whether the icon area is shown.
        /// </summary>
        private void OnIconPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(IconState.Visibility)))
            {
                UpdateIsIconAreaVisible();
            }
        }

        /// <summary>
        /// Maps the semantic type to a visual state; any other value leaves the state unchanged.
        /// Becoming a landmark also removes all of the item's connections. After that, the method
        /// re-layers the container, re-applies the counter-scale once loaded, and refreshes the pin
        /// and the clipping for the new state.
        /// </summary>
        private void UpdateSemanticType()
        {
            if (Item?.SemanticType == SemanticTypes.Normal)
            {
                VisualState = VisualStates.Normal;
            }
            else if (Item?.SemanticType == SemanticTypes.Mindmap)
            {
                VisualState = VisualStates.Mindmap;
            }
            else if (Item?.SemanticType == SemanticTypes.Landmark)
            {
                VisualState = VisualStates.Landmark;
                Wall.ViewModel.RemoveAllConnections(Item);
            }

            Wall?.SetZIndex(this);
            if (IsLoaded)
            {
                // Call event handler explicitly for setting correct scaling factor (to default values)
                OnContentSpaceTransformChanged(this, new DependencyPropertyChangedEventArgs());
            }

            TryToSetPinsVisible();
            UpdateClippingGeometry();
        }

        /// <summary>
        /// Each tick moves 20 percent of the remaining distance and redraws this container's
        /// connection lines. A 100-unit gap shrinks to 80, then 64, and so on, getting within 0.1
        /// after 31 ticks. At that point the position snaps to the target, the handler unsubscribes
        /// and the count drops, which can raise IsReadyNow.
        /// </summary>
        private void OnTranslateClockElapsed(object sender, GlobalTimer.ElapsedTimeEventArgs e)
        {
            var distance = Item.Position - Position;
            Position += distance * 0.2;
            Wall.uxTightTwineCanvas.Update(this);
            if (!((Item.Position - Position).Length < 0.1))
            {
                return;
            }

            _animatePositionForOnce = false;
            Position = new Point(Item.Position.X, Item.Position.Y);
            GlobalTimer.Instance.TimerTick -= OnTranslateClockElapsed;
            NumberOfCurrentAnimations--;
        }

        /// <summary>
        /// With ScaleAnimated set, both axes ease to the new ScaleFactor over AnimationDuration,
        /// and IsReadyNow is raised when the animation completes. Otherwise the scale is set at
        /// once and the event is raised immediately.
        /// </summary>
        private void OnScaleFactorChanged(object sender, EventArgs e)
        {
            if (ScaleAnimated)
            {
                var animation = new DoubleAnimation(ScaleFactor, AnimationDuration) {EasingFunction = new CubicEase()};
                animation.Completed += (_, __) => RaiseIsReadyNowEvent();
                uxViewScale.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
                uxViewScale.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
            }
            else
            {
                uxViewScale.ScaleY = uxViewScale.ScaleX = ScaleFactor;
                RaiseIsReadyNowEvent();
            }
        }

        /// <summary>
        /// Once moves or scaling have settled, the viewer's context menu is repositioned to match.
        /// </summary>
        private void OnIsReadyNow(object sender, EventArgs e)
        {
            MetaViewer.OnUpdateContextMenuPosition();
        }

        private void RaiseIsReadyNowEvent()
        {
            IsReadyNow?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Accepts only a Surface drag whose data object holds an ImportEmoji under "Icon". The
        /// emoji is added to the item as a reaction of type "Emoji", and other drops are left
        /// unhandled.
        /// </summary>
        private void uxContainerOnDrop(object sender, SurfaceDragDropEventArgs e)
        {
            if (e.Cursor.Data is not IDataObject dataObject)
            {
                return;
            }

            if (dataObject.GetData("Icon") is not AppMenuImportPage.ImportEmoji emoji)
            {
                return;
            }

            var reactionObject = new ReactionObject
            {
                Type = "Emoji",
                Content = emoji.Emoji
            };

            Item.Reactions.Add(reactionObject);
            e.Handled = true;
        }

        /// <summary>
        /// A border resize changes both the clip rectangle and the pin hole position.
        /// </summary>
        private void uxContainerGroupBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateClippingGeometry();
        }

        /// <summary>
        /// Compares the dropped item's semantic type with the enum name of Landmark. When a
        /// matching item that is not a stack is dropped here, its own container tries to set a
        /// landmark parent at the drop position in wall content space.
        /// </summary>
        private void OnViewerDropped(object sender, DroppedViewerEventArgs e)
        {
            if (e.MetaViewer.Item is not ItemStack)
            {
                if (e.MetaViewer.Item.SemanticType == VisualStates.Landmark.ToString())
                {
                    if (e.MetaViewer.MetaContainer is ViewerContainer containerToDrop)
                    {
                        containerToDrop.TrySetLandmarkParent(e.Device.GetPosition(Wall.uxContentSpace));
                    }
                }
            }
        }

        /// <summary>
        /// Connection lines end at the decorator edges, so they are redrawn together with the clip.
        /// </summary>
        private void OnDecoratorSizeChanged()
        {
            Wall.uxTightTwineCanvas.Update(this);

            UpdateClippingGeometry();
        }

        #endregion
    }
}
