/*
 * A WPF canvas that draws one group of pinboard items as a convex hull around its members, with a
 * pin and a pop-up group handle. Items come from an ItemStack and are tracked in a Selection.
 * Dragging or pinching the hull runs through a ConvexHullManipulator into that Selection. Changes
 * to the stack, to each viewer container, and to edit mode feed a set of per-item smoothers. A
 * 20-tick timer advances those smoothers on the dispatcher and rebuilds the hull from their eased
 * bounds. Collapse and expand of the stack, dropping viewers onto the group, ripping them out, and
 * the handle's commands are all routed back to the stack or the active view model inside undo
 * batches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using InputFramework.WPFDevices.PreProcessing;
using Pinboard.DataModel;
using Pinboard.Export;
using Pinboard.Undo;
using Pinboard.Utilities;
using Pinboard.Utilities.ColorScheme;
using Pinboard.View.ContextMenu;
using Pinboard.View.Viewer;
using PixelLab.Common;

namespace Pinboard.View {
  /// <summary>
  /// Canvas that owns the hull, pin and group handle for one ItemStack and routes drops, rips and
  /// handle commands for it; the constructor must run before any other member is used.
  /// </summary>
  public class Group : Canvas, IDroppingTarget, IConnectable, ISelectable, ILandmarkable {

    #region Fields

    /// <summary>
    /// Base smoothing time. StartSmoother scales it up with item size but never below this value.
    /// </summary>
    private readonly int SMOOTHER_TIME = 180;

    /// <summary>
    /// Threshold passed to every Smoother; UpdateVisual uses TargetReached to decide when a
    /// smoother is finished.
    /// </summary>
    private readonly double SMOOTHER_TARGET_REACHED = 0.1;
    
    /// <summary>
    /// Stroke thickness given to the hull on creation; UpdateBorderStyle later replaces it with the
    /// active or normal pen's thickness.
    /// </summary>
    private readonly double VISUAL_BORDER_THICKNESS = 10;
    
    /// <summary>
    /// Initial hit border width. The constructor overwrites it from the
    /// StandardSelectionHitBorderThickness resource before AddConvexHull reads it.
    /// </summary>
    private readonly double HIT_BORDER_THICKNESS = 18;


    /// <summary>
    /// Pens looked up from the visualization canvas resources; UpdateBorderStyle picks one
    /// depending on Active.
    /// </summary>
    private readonly Pen _borderStyleActivated;
    private readonly Pen _borderStyleNormal;

    /// <summary>
    /// When false, OnViewerOver returns at once and no viewer is added temporarily while hovering.
    /// </summary>
    private static readonly bool _addItemToGroupOnOver;

    /// <summary>
    /// Margin added around the stack icon bounds before testing whether the whole hull fits inside
    /// it (the collapse preview and hide test).
    /// </summary>
    private readonly Thickness _packingMargin = new Thickness(25);
    
    /// <summary>
    /// Holds the group's member selectables. It is the source for hull points, translation, scaling
    /// and ViewersInGroup.
    /// </summary>
    private Selection _selection;

    private GroupHandle _groupHandle;

    /// <summary>
    /// Hull drawn around the members; null only after Dispose. Most methods read it without a null
    /// check.
    /// </summary>
    private ConvexHull _convexHull;
    private IConvexHullBehavior _convexHullBehavior;
    
    /// <summary>
    /// Small marker placed by UpdatePinPosition where a vertical ray from Center crosses the hull
    /// outline.
    /// </summary>
    private Pin _pin;

    /// <summary>
    /// True while the hull or a member is being manipulated; it suppresses hull regeneration on
    /// stack changes and smoothing on container Position changes.
    /// </summary>
    private bool _isTouchActive;

    /// <summary>
    /// Items whose containers are in a transformation. While the list is non-empty, hull hit
    /// testing stays off so touches reach the items.
    /// </summary>
    private List<ContentItem> _contentInteractionsActive = new List<ContentItem>();

    /// <summary>
    /// Items in edit mode. StartSmoother refuses them, UpdateSmootherTarget starts a smoother
    /// instead of retargeting, and UpdateVisual skips them.
    /// </summary>
    private List<ContentItem> _currentlyEditedViewer = new List<ContentItem>();
    /// <summary>
    /// Viewers added while hovering over the group (OnViewerOver), kept apart from permanent
    /// members so a rip-out only undoes the hover.
    /// </summary>
    private List<MetaViewer> _temporarilyAddedViewers = new List<MetaViewer>();

    /// <summary>
    /// Viewers whose smoother is retargeted every tick and never stopped for reaching its target.
    /// </summary>
    private List<MetaViewer> _registeredForPermanentSmoothing = new List<MetaViewer>();

    /// <summary>
    /// Drives UpdateVisual. It runs only while at least one smoother exists: CreateSmoother starts
    /// it and StopSmoother stops it.
    /// </summary>
    private Timer _clock;

    /// <summary>
    /// Active smoothers keyed by proxy; a proxy's Bounds is what RegenerateConvexHull uses in place
    /// of the live corners for that item.
    /// </summary>
    private Dictionary<ISmoothable, Smoother> _smoothedViewers = new Dictionary<ISmoothable, Smoother>();
    private readonly bool TIMEOUT_ACTIVATED;
    /// <summary>
    /// Auto-close timer for the group handle, only created when TIMEOUT_ACTIVATED is set.
    /// </summary>
    private DispatcherTimer _closeGroupHandleTimer;
    /// <summary>
    /// UI layer that hosts the group handle; Center is translated from _contentCanvas into this
    /// canvas before the handle is positioned.
    /// </summary>
    private Canvas _groupHandleCanvas;

    private Canvas _contentCanvas;

    /// <summary>
    /// Supplies PageHeight, the length of the ray UpdatePinPosition casts upward from Center.
    /// </summary>
    private PageManager _pageManager;

    private bool _active;
    #endregion

    /// <summary>
    /// Raised by RaiseViewerRippedOutOfGroupEvent when a member's container is dragged fully
    /// outside the hull; the group subscribes itself in the constructor.
    /// </summary>
    public event ViewerRippedOutOfGroupEvent ViewerRippedOutOfGroup;
    public delegate void ViewerRippedOutOfGroupEvent(object sender, ViewerRippedOutOfGroupArgs e);

    #region Constructors

    static Group() {
       
    }


    /// <summary>
    /// Payload of ViewerRippedOutOfGroup: the group and the viewer that left it.
    /// </summary>
    public class ViewerRippedOutOfGroupArgs {
      public Group Group { get; set; }
      public MetaViewer MetaViewer { get; set; }

      public ViewerRippedOutOfGroupArgs(Group group, MetaViewer viewer) {
        Group = group;
        MetaViewer = viewer;
      }
    }


    /// <summary>
    /// Wires the group to its stack, canvases and callbacks supplied by the caller, builds the
    /// hull, selection and timers, then adds the initial viewers.
    /// </summary>
    public Group(ItemStack itemStack,
      Canvas visualizationCanvas,
      Canvas uiCanvas,
      Canvas contentCanvas,
      PageManager pageManager,
      List<MetaViewer> list,
      Func<ContentItem, ISelectable> getSelectable,
      Func<MetaViewer, bool> isInExistingGroup,
     Func<ItemStack, Group> getGroup,
     Action<WPFTouchPointDevice, Group> activateGroup,
      Action<ContentItem, ContentItem> pileItems,
     Action<ItemStack, ContentItem> ripItemOutOfStack, 
     WallView wall) {

     // Pens and the hit border width must be read before AddConvexHull, which uses
     // HIT_BORDER_THICKNESS and UpdateBorderStyle.
     _borderStyleActivated  =(Pen) visualizationCanvas.FindResource("StandardSelectionPenStyle");
      _borderStyleNormal = (Pen) visualizationCanvas.FindResource("StandardGroupPenStyle");

      HIT_BORDER_THICKNESS = (double)visualizationCanvas.FindResource("StandardSelectionHitBorderThickness");

      IsInExistingGroup = isInExistingGroup;
      GetGroup = getGroup;
      ActivateGroup = activateGroup;
      PileItems = pileItems;
      RipItemOutOfStack = ripItemOutOfStack;
      Wall = wall;
      ItemStack = itemStack;
      // Stack membership and property changes drive hull regeneration, collapse/expand, title
      // marking and color updates; Dispose unsubscribes both.
      itemStack.Stack.CollectionChanged += OnStackCollectionChanged;
      itemStack.PropertyChanged += OnItemStackPropertyChanged;
      VisualizationCanvas = visualizationCanvas;
      _groupHandleCanvas = uiCanvas;
      _contentCanvas = contentCanvas;
      _pageManager = pageManager;
      // A placeholder style with color id 0 so UpdateColorStyle in AddConvexHull has something to
      // read; UpdateColorScheme below swaps in the stack's real color.
      VisualGroupStyle = new VisualGroupStyle(0);
     
      GetSelectable = getSelectable;

      // The hull must exist before the behavior: AddConvexHullBehavior throws if it is null.
      AddConvexHull();
      AddConvexHullBehavior(visualizationCanvas);

      // Selection is created before Add(list) because Add puts each viewer's selectable into it.
      _selection = new Selection(getSelectable);
      _selection.ViewerFlagMode =Selection.FlagMode.Group;
      _selection.SelectionScaled += OnSelectionScaled;
      _selection.SelectionMoved += OnSelectionMoved;

      // 20-unit interval; the Elapsed handler only posts UpdateVisual to the dispatcher, since
      // this timer does not run on the UI thread.
      _clock = new Timer(20);
      _clock.Elapsed += OnClockElapsed;

      if (TIMEOUT_ACTIVATED) {
        _closeGroupHandleTimer = new DispatcherTimer();
        _closeGroupHandleTimer.Interval = TimeSpan.FromSeconds(5);
        _closeGroupHandleTimer.Tick += OnCloseGroupHandleTimerTick;
      }

      Add(list);

      UpdateColorScheme();

      // Long press opens the handle at the press point, single tap opens it at the center; both
      // first activate the group.
      PreProcessor.AddLongDownEventHandler(this, OnLongDownOnGroup);

      ViewerOver += OnViewerOver;
      ViewerDropped += OnViewerDropped;

      PreProcessor.AddSingleTapEventHandler(this, OnTapOnGroup);
      ViewerRippedOutOfGroup += OnViewerRippedOutOfGroup;
      
      // On load, RegenerateConvexHull runs again, presumably because member corner coordinates are
      // only meaningful once laid out.
      Loaded += OnLoaded;
    }

    /// <summary>
    /// Releases members and handlers; the group should not be used afterwards because _convexHull
    /// becomes null.
    /// </summary>
    public void Dispose() {
      // A copy is taken because Remove calls _selection.RemoveElement and would otherwise change
      // the collection being iterated.
      var viewerList = new List<ViewerContainer>(_selection.Selectables.OfType<ViewerContainer>().ToArray());
      Remove(viewerList, true);
    
      RemoveGroupHandle();

      _clock.Stop();
      _clock.Elapsed -= OnClockElapsed;

      if (_convexHull != null) {
        _convexHullBehavior.Dispose();
        Children.Remove(_convexHull);
        _convexHullBehavior = null;
        _convexHull = null;
      }

      // With no stack there are no subscriptions to undo.
      if (ItemStack == null) return;
      
      ItemStack.Stack.CollectionChanged -= OnStackCollectionChanged;
      ItemStack.PropertyChanged -= OnItemStackPropertyChanged;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Center of the hull's points, or the stack's stored Position when there is no hull yet or it
    /// has no points.
    /// </summary>
    public Point Center {
      get {
        if (_convexHull == null || _convexHull.HasPoints == false)
          return ItemStack.Position;
        return _convexHull.PointsCenter;
      }
    }

    public IPinControl PinControl {
      get { return _pin; }
    }

    public Point TranslateCenter(UIElement relativeTo) {
      return TranslatePoint(Center, relativeTo);
    }

    /// <summary>
    /// Hull outline translated into another element's coordinates, used for connecting twines to
    /// the group.
    /// </summary>
    public List<Point> GetCornerCoordinates(UIElement relativeTo) {
      return SafeHullPoints.Select(p => TranslatePoint(p, relativeTo)).ToList();
    }

    public bool CanBeConnected {
      get { return true; }
    }

    private Func<MetaViewer, bool> IsInExistingGroup { get; set; }
    private Func<ItemStack, Group> GetGroup { get; set; }

    private Action<WPFTouchPointDevice, Group> ActivateGroup { get; set; }
    private Action<ContentItem, ContentItem> PileItems { get; set; }
    private Action<ItemStack, ContentItem> RipItemOutOfStack { get; set; }
    public VisualGroupStyle VisualGroupStyle { get; set; }
    public Func<ContentItem, ISelectable> GetSelectable { get; }

    /// <summary>
    /// A fresh list on each read, holding only the ViewerContainer members; other selectable kinds
    /// are left out.
    /// </summary>
    public List<MetaViewer> ViewersInGroup {
      get {
        return
          _selection.Selectables.Where(selectable => selectable is ViewerContainer).Select(
            container => ((ViewerContainer) container).MetaViewer).ToList();
      }
    }

    public ItemStack ItemStack { get; set; }

    private Canvas VisualizationCanvas { get; set; }

    private bool _onStackGroup;
    private TouchDevice _captureOnLoaded;

    /// <summary>
    /// Setting the same value is a no-op. Deactivating removes any open handle, and either change
    /// switches the hull pen.
    /// </summary>
    public bool Active {
      get { return _active; }
      set {
        if (value == _active) {
          return;
        }
        _active = value;
        if (_active == false) {
          RemoveGroupHandle();
          
        }
        UpdateBorderStyle();
    }
    }

    /// <summary>
    /// Hull points when the hull has them, else the four corners of the stack bounds, else an empty
    /// list when there is no stack.
    /// </summary>
    private IList<Point> SafeHullPoints {
      get {
        if (_convexHull?.HullPoints != null) return _convexHull.HullPoints.Points;
        if (ItemStack == null) return new List<Point>();
        return ItemStack.Bounds.GetCornerPoints();
      }
    }

    /// <summary>
    /// Axis-aligned bounds of the hull polygon, built from SafeHullPoints.
    /// </summary>
    public Rect Bounds {
      get { return new PolygonRegion(SafeHullPoints.ToList()).Bounds; }
    }

    public bool IsCurrentlyAnimated {
      get { return false; }
    }

    public ContentItem Item {
      get { return ItemStack; }
    }

    public WallView Wall { get; set; }

    bool ISelectable.IsHitTestVisible {
      get { return base.IsHitTestVisible; }
      set { base.IsHitTestVisible = value; }
    }

    #endregion

    #region methods

    public event ViewerOverEvent ViewerOver;

    public event ViewerOffEvent ViewerOff;

    public event ViewerDroppedEvent ViewerDropped;

    public event ViewerContainer.IsReadyEvent IsReadyNow;

    /// <summary>Raises an event indicating that <see cref="droppedElement"/> has been dropped over
    /// this <see cref="Group"/>.</summary>
    /// <param name="device">The <see cref="WPFTouchPointDevice"/> that activated the event.</param>
    /// <param name="droppedElement">The <see cref="MetaViewer"/> that was dropped over this <see cref="Group"/>.</param>
    public void RaiseViewerOverEvent(WPFTouchPointDevice device, MetaViewer droppedElement) {
      var args = new DroppedViewerEventArgs() {
        MetaViewer = droppedElement,
        Device = device
      };
      if (ViewerOver != null) {
        ViewerOver(this, args);
      }
    }

    /// <summary>
    /// Notifies ViewerOff subscribers that a hovering viewer has left; the group itself does not
    /// subscribe.
    /// </summary>
    public void RaiseViewerOffEvent(WPFTouchPointDevice device, MetaViewer droppedElement) {
      var args = new DroppedViewerEventArgs() {
        MetaViewer = droppedElement,
        Device = device
      };
      if (ViewerOff != null) {
        ViewerOff(this, args);
      }
    }

    /// <summary>
    /// Notifies ViewerDropped subscribers, including OnViewerDropped, which piles or re-parents the
    /// dropped item.
    /// </summary>
    public void RaiseViewerDroppedEvent(WPFTouchPointDevice device, MetaViewer droppedElement) {
      var args = new DroppedViewerEventArgs() {
        MetaViewer = droppedElement,
        Device = device
      };
      if (ViewerDropped != null) {
        ViewerDropped(this, args);
      }
    }

    /// <summary>
    /// Adds each viewer, then rebuilds the hull once for the whole batch instead of once per
    /// viewer.
    /// </summary>
    public void Add(List<MetaViewer> list) {
      foreach (var viewer in list) {
        Add(viewer);
      }

      RegenerateConvexHull();
    }

    /// <summary>
    /// Detaches each container from smoothing, selection, routed events, the manipulator and edit
    /// tracking, then rebuilds the hull once at the end.
    /// </summary>
    public void Remove(List<ViewerContainer> list, bool disintegrateStack) {
      foreach (var viewer in list) {
        // Stopping the smoother first drops its proxy, so the hull no longer uses eased bounds for
        // this item.
        StopSmoother(viewer.Item);

        _selection.RemoveElement(viewer);

        MetaContainerTransformationRoutedEvents.RemoveTransformationStartingHandler(OnContainerTransformationStarting, viewer);
        MetaContainerTransformationRoutedEvents.RemoveTransformationChangedHandler(OnContainerTransformationChanged, viewer);
        MetaContainerTransformationRoutedEvents.RemoveTransformationCompletedHandler(OnContainerTransformationCompleted, viewer);

        _convexHullBehavior?.DetachChild(viewer);

        viewer.PropertyChanged -= OnViewerContainerPropertyChanged;

        _contentInteractionsActive.Remove(viewer.Item);
        // Once removed, the item's own style wins over the group's.
        viewer.Item.OverrideGroupStyle = true;

        // If this was the last item under manipulation, hull hit testing and the touch flag are
        // reset so they are not left stuck off.
        if (_contentInteractionsActive.Count == 0) {
          _convexHull.IsHitTestVisible = true;
          _isTouchActive = false;
        }

        viewer.MetaViewer.EditModeChanged -= OnEditStateChanged;
        
        // When only a few items leave (not a full disintegration) and one of them is the stack's
        // title, the title reference is cleared.
        if (!disintegrateStack) {
          if (ItemStack.TitleItemGUID.Equals(viewer.Item.GUID)) {
            ItemStack.TitleItemGUID = Guid.Empty;
          } 
        }

        viewer.MetaViewer.Marked = false;

        if (_currentlyEditedViewer.Contains(viewer.Item))
          _currentlyEditedViewer.Remove(viewer.Item);
      }
      RegenerateConvexHull();
    }

    /// <summary>
    /// True when a viewer for the same item was added by hovering; matching is by item equality,
    /// not by viewer instance.
    /// </summary>
    public bool IsTemporaryViewerOfGroup(MetaViewer viewer) {
      return GetCorrespondingViewer(viewer, _temporarilyAddedViewers) != null;
    }

    public bool IsTemporaryItemOfGroup(ContentItem item) {
      return GetCorrespondingViewer(item, _temporarilyAddedViewers) != null;
    }

    /// <summary>
    /// Member of the group that was not added by hovering.
    /// </summary>
    public bool IsOrdinaryViewerOfGroup(MetaViewer viewer) {
      return GetCorrespondingViewer(viewer, ViewersInGroup) != null && IsTemporaryViewerOfGroup(viewer) == false;
    }

    public bool IsOrdinaryItemOfGroup(ContentItem item) {
      return GetCorrespondingViewer(item, ViewersInGroup) != null && IsTemporaryItemOfGroup(item) == false;
    }

    /// <summary>
    /// Casts a ray from Center straight up for one page height and finds the first hull edge it
    /// crosses. The pin is placed there and the hull outline is clipped under it.
    /// </summary>
    public void UpdatePinPosition() {
      var direction = new Vector(0, -1) * _pageManager.PageHeight;

      var points = SafeHullPoints;

      // Edges run from each point to the next, and the last one wraps back to points[0] to close
      // the polygon.
      for (var index = 0; index < points.Count; index++) {
        var point = points[index];

        var nextPoint = points[0];

        if (index + 1 < points.Count) {
          nextPoint = points[index + 1];
        }

        if (InkUtilities.DetectIntersection(point, nextPoint, Center, Center + direction)) {
          var intersection = InkUtilities.LocateIntersection(point, nextPoint, Center, Center + direction);

          // The pin is 16 by 16, so shifting by 8 centers it on the intersection; the stack's
          // Position is moved to the same point.
          _pin.RenderTransform = new TranslateTransform(intersection.X - 8, intersection.Y - 8);
          Item.Position = new Point(intersection.X, intersection.Y);

          var circle = new EllipseGeometry(intersection, 8, 8);

          var parentWindow = Window.GetWindow(VisualizationCanvas);

          if (parentWindow == null || _convexHull == null) return;

          // Window rectangle in visualization-canvas coordinates, used only for its size to
          // enlarge the clip rectangle generously.
          var point1 = parentWindow.TransformToVisual(VisualizationCanvas)
            .TransformBounds(new Rect(parentWindow.RenderSize));

          // Clip is the hull bounds grown by the window size on every side, minus an 8-radius
          // circle at the pin; e.g. a pin at (100,50) cuts a 16-wide hole there so the outline
          // does not draw over the pin.
          var result = Geometry.Combine(
            new RectangleGeometry(_convexHull.HullPoints.Bounds.Enlarge(new Thickness(point1.Width, point1.Height, point1.Width, point1.Height))), circle, GeometryCombineMode.Exclude, new TranslateTransform());

          _convexHull.ClippingGeometry = result;
          return;
        }
      }
    }

    /// <summary>
    /// Makes a hovering viewer behave like a member while it stays: marked grouped, selected,
    /// smoothed and listening for transformation changes, without going through PileItems.
    /// </summary>
    private void AddTemporarilyToGroup(MetaViewer viewer) {
      _temporarilyAddedViewers.Add(viewer);
      viewer.SetGrouped(ItemStack);
      _selection.AddElement(GetSelectable(viewer.Item));

      // Stop then start restarts the smoother from the viewer's current bounds.
      StopSmoother(viewer.Item);
      StartSmoother(viewer);


      MetaContainerTransformationRoutedEvents.AddTransformationChangedHandler(OnContainerTransformationChanged,
        viewer);
      MetaContainerTransformationRoutedEvents.AddTransformationCompletedHandler(OnContainerTransformationCompleted,
        viewer);
      var container = viewer.MetaContainer as ViewerContainer;
      if (null != container) {
        container.PropertyChanged += OnViewerContainerPropertyChanged;
      }


      UpdateVisual();
    }

    /// <summary>
    /// Undoes AddTemporarilyToGroup for the stored instance that matches the given viewer's item.
    /// </summary>
    private void RemoveTemporarilyFromGroup(MetaViewer viewer) {
      var actualViewer = GetCorrespondingViewer(viewer, _temporarilyAddedViewers);
      _temporarilyAddedViewers.Remove(actualViewer);
      _selection.RemoveElement(GetSelectable(actualViewer.Item));

      MetaContainerTransformationRoutedEvents.RemoveTransformationChangedHandler(
        OnContainerTransformationChanged, actualViewer.MetaContainer);
      MetaContainerTransformationRoutedEvents.RemoveTransformationCompletedHandler(
        OnContainerTransformationCompleted, actualViewer.MetaContainer);

      var container = actualViewer.MetaContainer as ViewerContainer;
      if (null != container) {
        container.PropertyChanged -= OnViewerContainerPropertyChanged;
      }
    }

    /// <summary>
    /// Creates the hull with its 64-size stack icon plus the pin, styles both and adds them as
    /// children; calling again does nothing.
    /// </summary>
    private void AddConvexHull() {
      if (_convexHull != null) return;

      _convexHull = new ConvexHull() {
        StrokeThickness = VISUAL_BORDER_THICKNESS,
        HitBorderThickness = HIT_BORDER_THICKNESS,
        uxStackIcon = {
          IconSize = 64,
          ItemStack = ItemStack
        }
      };
      // The icon is shown only for a collapsed stack, whose hull then wraps the icon bounds
      // instead of the items.
      _convexHull.uxStackIcon.Visibility = Visibility.Hidden;
      if (ItemStack.Collapsed) {
        _convexHull.uxStackIcon.Visibility = Visibility.Visible;
        _convexHull.UseIconBounds = true;
      }

      _pin = new Pin {
        Connectable = this,
        Width = 16,
        Height = 16
      };
      UpdateColorStyle();
      UpdateBorderStyle();
      Children.Add(_convexHull);
      Children.Add(_pin);
      _pin.PermanentState = Pin.PinState.Ready;
    }

    /// <summary>
    /// Connects hull gestures to the selection; the manipulator only works while the wall is not
    /// read-only.
    /// </summary>
    private void AddConvexHullBehavior(Panel manipulationContainer) {
      if (_convexHull == null) throw new InvalidOperationException("_convexHull is null");

      if (_convexHullBehavior != null) {
        return;
      }

      _convexHullBehavior = new ConvexHullManipulator(manipulationContainer, _convexHull);
      _convexHullBehavior.Starting += Starting;
      _convexHullBehavior.Completed += InteractionCompleted;
      _convexHullBehavior.ScaleSelection += Scale;
      _convexHullBehavior.TranslateSelection += Translate;
      _convexHullBehavior.IsEnabled = () => !WallView.GetIsReadOnly(this);
    }

    /// <summary>
    /// Captures a pending touch device once the group is in the visual tree, queued at Input
    /// priority so capture happens after load completes.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e) {
      if (_captureOnLoaded != null) {
        Dispatcher.BeginInvoke(new Action<TouchDevice, UIElement>((t, elem) => {
          t.Capture(elem);
        }),
          DispatcherPriority.Input, _captureOnLoaded, this);
        _captureOnLoaded = null;
      }
      RegenerateConvexHull();
    }

    /// <summary>
    /// Gesture start on the hull: activates the group and, for real (non-injected) input, opens an
    /// undo batch that InteractionCompleted closes.
    /// </summary>
    private void Starting(InteractingUser manipulatingUser, bool isInjected, Point? manipulatorPosition) {
      ActivateGroup(UserContext.CurrentDevice, this);

      if (!isInjected) {
        HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
      }

      // Members are disabled and their smoothers stopped so easing does not fight the direct
      // translation and scaling of the selection.
      _selection.DisableItemsForInteraction();
      foreach (MetaViewer viewer in ViewersInGroup) {        
        StopSmoother(viewer.Item);
      }
      _isTouchActive = true;
    }

    /// <summary>
    /// Zero-length offsets are skipped so no empty move is sent to the selection.
    /// </summary>
    private void Translate(Vector offset, Point? manipulatorPosition) {
      if (offset.LengthSquared == 0) {
        return;
      }

      _selection.TranslateSelection(offset, manipulatorPosition);
    }

    /// <summary>
    /// A factor of exactly 1 changes nothing and is skipped.
    /// </summary>
    private void Scale(double scale, Point? manipulationOrigin, Point? manipulatorPosition) {
      if (scale == 1d) {
        return;
      }

      _selection.ScaleSelection(scale, manipulationOrigin, manipulatorPosition);
    }

    /// <summary>
    /// Gesture end on the hull: re-enables members, re-opens the handle and closes the undo batch
    /// begun in Starting.
    /// </summary>
    private void InteractionCompleted(InteractingUser obj, Point? manipulatorPosition) {
      _selection.EnableItemsForInteraction();            
      if (ItemStack.Collapsed == false) {
        _convexHull.uxStackIcon.Visibility = Visibility.Hidden;
      }

      InitializeGroupHandle();
      // Icon bounds grown by 25 on each side; if the whole hull fits inside, e.g. a 100 by 100
      // hull within a 114 by 114 area, the group was pinched small enough to hide its items.
      var iconBounds = _convexHull.uxStackIcon.GetCornerCoordinates(VisualizationCanvas).GetBounds();
      iconBounds = iconBounds.Enlarge(_packingMargin);
      Rect hullBounds = _convexHull.HullPoints.Bounds;
      _convexHull.uxStackIcon.WillCollapse = false;
      _convexHull.uxStackIcon.IsBorderVisible = false;
      if (ItemStack.Collapsed == false && iconBounds.Contains(hullBounds)) {
        foreach (ISelectable selectable in _selection.Selectables) {
          selectable.Item.IsVisible = false;
        }
      }
      

      // Clearing PeekScale on an expanded stack means the next scale gesture records a fresh
      // reference scale.
      if (ItemStack.Collapsed == false) {
        ItemStack.PeekScale = null;
      }
      HistoryManager.Instance.EndBatch(obj);
      _isTouchActive = false;
    }

    /// <summary>
    /// Long press: activates the group and opens the handle at the press point instead of at
    /// Center.
    /// </summary>
    private void OnLongDownOnGroup(object sender, LongDownRoutedEventArgs args) {
      
      ActivateGroup(args.Device, this);
      var point = args.GetPosition(this);

      InitializeGroupHandle(point);
      _groupHandle.Open();
    }

    /// <summary>
    /// Moves the hull visually by adding the offset to this canvas's RenderTransform;
    /// RegenerateConvexHull resets that transform once real points are rebuilt.
    /// </summary>
    private void OnSelectionMoved(object sender, Selection.SelectionMovedEventArgs e,
      Point? manipulatorPosition) {
      var matrix = RenderTransform.Value;
      matrix.Translate(e.Offset.X, e.Offset.Y);
      RenderTransform = new MatrixTransform(matrix);

      if (_groupHandle != null) RemoveGroupHandle();
      Item.Position = Item.Position + e.Offset;
    }

    /// <summary>
    /// Live feedback while scaling: records the reference scale, shows the icon, and previews
    /// whether releasing now would collapse the stack.
    /// </summary>
    private void OnSelectionScaled(object sender, Selection.SelectionScaledEventArgs e) {
      
      // Stores the first item's GUID and scale once, so ExpandStack can later compute the factor
      // back to this size.
      if (ItemStack.PeekScale == null) {
        ItemStack.PeekScale = new Tuple<Guid, double>(ItemStack.Stack.First().GUID, ItemStack.Stack.First().ScaleFactor);
      }

      _convexHull.uxStackIcon.IsBorderVisible = true;
      _convexHull.uxStackIcon.Visibility = Visibility.Visible;

      if (_groupHandle != null) RemoveGroupHandle();

      // A collapsed stack being shrunk further needs no hull update.
      if (ItemStack.Collapsed && e.UniformScale <= 1) {
        return;
      }
      
      // The icon position is frozen during the rebuild so it stays anchored while the hull changes
      // around it.
      _convexHull.UpdateIconPosition = false;
      RegenerateConvexHull();

      _convexHull.UpdateIconPosition = true;
      var iconBounds = _convexHull.uxStackIcon.GetCornerCoordinates(VisualizationCanvas).GetBounds();
      iconBounds = iconBounds.Enlarge(_packingMargin);
      var hullBounds = _convexHull.HullPoints.Bounds;
      if (ItemStack.Collapsed == false && iconBounds.Contains(hullBounds)) {
        _convexHull.uxStackIcon.WillCollapse = true;
      }
      else {
        _convexHull.uxStackIcon.WillCollapse = false;
      }

      // Growing a collapsed stack shows its items again.
      if (e.UniformScale > 1 & ItemStack.Collapsed) {
        foreach (ISelectable selectable in _selection.Selectables) {
          selectable.Item.IsVisible = true;
        }
      }
    }

    /// <summary>
    /// A member's own drag begins: hull hit testing is turned off so the hull does not take the
    /// touches, and the item starts smoothing.
    /// </summary>
    private void OnContainerTransformationStarting(object sender, RoutedEventArgs e) {
      _convexHull.IsHitTestVisible = false;
      var container = e.OriginalSource as MetaContainer;
      if (container == null || container.MetaViewer.Item == null) return;
      _contentInteractionsActive.Add(container.MetaViewer.Item);
      _isTouchActive = true;
      StartSmoother(container.MetaViewer);
    }

    /// <summary>
    /// Retargets the member's smoother on every change and raises a rip-out when none of its
    /// corners remain inside the hull.
    /// </summary>
    private void OnContainerTransformationChanged(object sender, RoutedEventArgs e) {
      var container = e.OriginalSource as MetaContainer;
      if (container == null || container.MetaViewer.Item == null) return;

      UpdateSmootherTarget(container.MetaViewer);

      if (IsOutsideHull(container)) {
        RaiseViewerRippedOutOfGroupEvent(this, container.MetaViewer);
      }
    }

    /// <summary>
    /// When the last member manipulation ends, hull hit testing and the touch flag are restored.
    /// </summary>
    private void OnContainerTransformationCompleted(object sender, RoutedEventArgs e) {
      var container = e.OriginalSource as MetaContainer;
      var contentItem = container?.MetaViewer.Item;
      if (contentItem == null) return;
      _contentInteractionsActive.Remove(contentItem);

      if (_contentInteractionsActive.Count != 0) return;
      _convexHull.IsHitTestVisible = true;
      _isTouchActive = false;
    }

    /// <summary>
    /// Size changes retarget smoothing; the sender may be either the container or the viewer.
    /// </summary>
    private void OnViewerSizeChanged(object sender, EventArgs e) {
      switch (sender) {
        case ViewerContainer container1:
          UpdateSmootherTarget(container1);
          break;
        case MetaViewer viewer1:
          UpdateSmootherTarget(viewer1);
          break;
      }
    }

    /// <summary>
    /// Entering edit mode takes the item out of hull manipulation and smoothing; leaving edit mode
    /// reattaches it and restarts smoothing.
    /// </summary>
    private void OnEditStateChanged(object sender, EventArgs e) {
      var viewer = sender as MetaViewer;
      if (viewer == null) return;

      if (viewer.EditMode) {
        _convexHullBehavior?.DetachChild(viewer.MetaContainer);
        StopSmoother(viewer.Item);
        _currentlyEditedViewer.Add(viewer.Item);
      }
      else {
        _convexHullBehavior?.AttachChild(viewer.MetaContainer);

        _currentlyEditedViewer.Remove(viewer.Item);
        StartSmoother(viewer);
      }
    }

    /// <summary>
    /// Hover adds the viewer temporarily only if it is not already here, not in another group, and
    /// not a stack itself.
    /// </summary>
    private void OnViewerOver(object sender, DroppedViewerEventArgs e) {
      if (!_addItemToGroupOnOver) {
        return;
      }

      if (!ViewersInGroup.Contains(e.MetaViewer) && !IsInExistingGroup(e.MetaViewer) &&
          !(e.MetaViewer.Item is ItemStack)) {
        AddTemporarilyToGroup(e.MetaViewer);
      }
    }

    /// <summary>
    /// Dropping a normal item onto an expanded group piles it into the stack; landmarks and
    /// mindmaps are excluded from piling.
    /// </summary>
    private void OnViewerDropped(object sender, DroppedViewerEventArgs e) {
      if (!(e.MetaViewer.Item is ItemStack) && !ItemStack.Collapsed&&

          e.MetaViewer.Item.SemanticType != ViewerContainer.VisualStates.Landmark.ToString() &&
          e.MetaViewer.Item.SemanticType != ViewerContainer.VisualStates.Mindmap.ToString()
          ) {
        PileItems(ItemStack, e.MetaViewer.Item);
      }

      // A dropped landmark instead tries to take a parent at the drop point in content-canvas
      // coordinates.
      if (!(e.MetaViewer.Item is ItemStack) && e.MetaViewer.Item.SemanticType == ViewerContainer.VisualStates.Landmark.ToString() ){
        if (e.MetaViewer.MetaContainer is ViewerContainer c)
          c.TrySetLandmarkParent(e.Device.GetTouchPoint(_contentCanvas).Position);
      }
    }

    /// <summary>
    /// A temporary viewer leaving just reverts the hover; a real member is removed through the
    /// RipItemOutOfStack callback after its smoothing stops.
    /// </summary>
    private void OnViewerRippedOutOfGroup(object sender, ViewerRippedOutOfGroupArgs e) {
      if (IsTemporaryViewerOfGroup(e.MetaViewer)) {
        RemoveTemporarilyFromGroup(e.MetaViewer);
      }
      else {
        _isTouchActive = false;
        StopSmoother(e.MetaViewer.Item);
        RipItemOutOfStack(ItemStack, e.MetaViewer.Item);
      }
    }

    /// <summary>
    /// Marking the tap handled keeps it from reaching elements underneath.
    /// </summary>
    private void OnTapOnGroup(object sender, SingleTapRoutedEventArgs e) {
      ActivateGroup(e.Device, this);
      InitializeGroupHandle();
      e.Handled = true;
    }

    /// <summary>
    /// Opens the handle at the hull center, but only for the active group; the hull is rebuilt
    /// first so Center is current.
    /// </summary>
    private void InitializeGroupHandle() {
      if (!Active) {
        return;
      };
      RegenerateConvexHull();

      var position = _contentCanvas.TranslatePoint(Center, _groupHandleCanvas);
      InitializeGroupHandle(position);
      
      if (TIMEOUT_ACTIVATED) {
        _closeGroupHandleTimer.Start();
      }
    }

    /// <summary>
    /// Replaces any open handle with a new one wired to this group's commands and centered on the
    /// given point in the handle canvas.
    /// </summary>
    private void InitializeGroupHandle(Point position) {
      RemoveGroupHandle();
      _groupHandle = new GroupHandle(ItemStack.ColorID, ItemStack.Collapsed);
      _groupHandle.ColorSelection += OnHandleColorChanged;
      _groupHandle.GroupSelection += OnHandleGroupSelection;
      _groupHandle.RemoveSelection += OnHandleRemoveSelection;
      _groupHandle.DuplicateSelection += OnHandleDuplicateSelection;
      _groupHandle.CutSelection += OnHandleCutSelection;
      _groupHandle.CopySelection += OnHandleCopySelection;
      _groupHandle.ExportSelection += OnGroupHandleExportSelection;
      _groupHandle.StackGroup += OnStackGroup;
      _groupHandle.OverrideGroupStyle += OnOverrideGroupStyle;
      _groupHandle.CmdPrint.ExecuteTargets += OnPrintSelection;
      _groupHandle.CmdPrint.CanExecuteTargets += OnCanPrintSelection;

      // The offset by half the handle size puts its center, not its top-left corner, on the
      // position.
      _groupHandle.RenderTransform = new TranslateTransform(position.X - _groupHandle.Width / 2,
        position.Y - _groupHandle.Height / 2);
      _groupHandleCanvas.Children.Add(_groupHandle);

      // On a read-only wall the handle exists but stays hidden.
      if (WallView.GetIsReadOnly(this)) {
        _groupHandle.Visibility = Visibility.Hidden;
      }
    }

    /// <summary>
    /// Copies the stack color onto every item as one undoable step, then closes the handle.
    /// </summary>
    private void OnOverrideGroupStyle(object sender, DeviceEventArgs e) {
      HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
      ItemStack.Stack.ForEach(item => item.ColorID = ItemStack.ColorID);
      HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
      RemoveGroupHandle();
    }

    /// <summary>
    /// Moves an existing handle to a new center and closes it; with no handle this does nothing.
    /// </summary>
    private void UpdateGroupHandlePosition(Point position) {
      if(_groupHandle == null) return;

      _groupHandle.RenderTransform = new TranslateTransform(position.X - _groupHandle.Width / 2, position.Y - _groupHandle.Height / 2);
      _groupHandle.Close();
    }

    private void UpdateGroupHandlePosition() {
      var position = _contentCanvas.TranslatePoint(Center, _groupHandleCanvas);
      UpdateGroupHandlePosition(position);
    }

    private bool OnCanPrintSelection(object arg) {
      return true;
    }
    
    private void OnPrintSelection(CommandParameterObject obj) {
      PrintSelection();
    }

    /// <summary>
    /// Prints the item stack of this group.
    /// </summary>
    protected void PrintSelection() {
      var result = new List<ContentItem> { ItemStack };
      new Print().PrintSelection(result, ViewModelManager.Instance.ActiveViewModel, false);
    }

    private void OnGroupHandleExportSelection(object sender, DeviceEventArgs e) {
      var result = new List<ContentItem> { ItemStack };
      ExportHandler.Instance.ExportSelectionWithDialog(result, ViewModelManager.Instance.ActiveViewModel);
    }

    private void OnCloseGroupHandleTimerTick(object sender, EventArgs e) {
      if (TIMEOUT_ACTIVATED) {
        _closeGroupHandleTimer.Stop();
      }
      RemoveGroupHandle();
    }

    /// <summary>
    /// Removes the handle from its canvas if present; the field keeps its reference.
    /// </summary>
    private void RemoveGroupHandle() {
      if (TIMEOUT_ACTIVATED) {
        _closeGroupHandleTimer.Stop();
      }
      if (_groupHandle != null && _groupHandleCanvas.Children.Contains(_groupHandle)) {
        _groupHandleCanvas.Children.Remove(_groupHandle);
      }
    }

    private void OnHandleColorChanged(object sender, ChangeColorEventArgs e) {
      ItemStack.ColorID = e.ColorId;
    }

    /// <summary>
    /// The handle's group command dissolves the stack inside one undo batch.
    /// </summary>
    private void OnHandleGroupSelection(object sender, DeviceEventArgs e) {
      HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

      ViewModelManager.Instance.ActiveViewModel.DisintegrateStack(ItemStack);

      HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
    }

    /// <summary>
    /// Duplicates the stack, then moves the copy under the touch point (or 20 up with no device).
    /// </summary>
    private void OnHandleDuplicateSelection(object sender, DeviceEventArgs e) {
      HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
      
      var duplicatedStack = ViewModelManager.Instance.ActiveViewModel.DuplicateItemStack(ItemStack);

      RemoveGroupHandle();

      var duplicatedGroup = GetGroup(duplicatedStack);

      var translation = new Vector(0, -20);

      if (e.Device != null) {
        // Center mapped through the hull's render transform gives the point that the translation
        // is measured from.
        var screenPosition = Point.Multiply(Center, _convexHull.RenderTransform.Value);
        translation = e.Device.GetTouchPoint(VisualizationCanvas).Position - screenPosition;
      }

      duplicatedGroup.Translate(translation, null);

      // If the finger is still moving, the copy's manipulator gets an injected down so the drag
      // continues on it; Starting skips BeginBatch for injected input while InteractionCompleted
      // calls EndBatch, so the batch is left open here rather than closed.
      if (e.Device?.GetTouchPoint(this).Action == TouchAction.Move) {
        duplicatedGroup._convexHullBehavior?.InjectDownAfterDuplicate(e.Device);
      }
      else {
        HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
      }
    }

    /// <summary>
    /// The finally block closes the undo batch even if removal throws.
    /// </summary>
    private void OnHandleRemoveSelection(object sender, DeviceEventArgs e) {
      HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
      try {
        ViewModelManager.Instance.ActiveViewModel.RemoveItem(ItemStack, true);
      }
      finally {
        HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
      }
    }


    private void OnHandleCopySelection(object sender, DeviceEventArgs e) {
      ClipboardExporter.CopyToClipboard(new List<ContentItem>{ItemStack}, Center, false);
    }

    /// <summary>
    /// Copies the stack with the cut flag, then removes it, both in one undo batch.
    /// </summary>
    private void OnHandleCutSelection(object sender, DeviceEventArgs e) {
      HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

      try {
        ClipboardExporter.CopyToClipboard(new List<ContentItem>{ItemStack}, Center, true);

        ViewModelManager.Instance.ActiveViewModel.RemoveItem(ItemStack, true);
      }
      finally {
        HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
      }
    }

    /// <summary>
    /// Collapse/expand toggle from the handle; _onStackGroup marks this window so ExpandStack knows
    /// to restore the recorded scale.
    /// </summary>
    private void OnStackGroup(object sender, DeviceEventArgs e) {
      _onStackGroup = true;
      HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

      if (ItemStack.PeekScale == null && !ItemStack.Collapsed) {
        ItemStack.PeekScale = new Tuple<Guid, double>(ItemStack.Stack.First().GUID,ItemStack.Stack.First().ScaleFactor);
      }

      // Hides all items of an expanded stack, or shows all items of a collapsed one.
      if (!ItemStack.Collapsed) {
        foreach (ISelectable selectable in _selection.Selectables) {
          selectable.Item.IsVisible = false;
        }
      }
      else {
        foreach (ISelectable selectable in _selection.Selectables) {
          selectable.Item.IsVisible = true;
        }
      }

      HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
      _onStackGroup = false;
    }

    /// <summary>
    /// Stack became collapsed: during a gesture the selection is first shrunk to icon size, then
    /// the hull switches to the icon bounds.
    /// </summary>
    private void CollapseStack() {
      if (_groupHandle != null) RemoveGroupHandle();

      if (_isTouchActive) {
        ScaleSelectionToCollapsedScale();
      }
      _convexHull.uxStackIcon.Visibility = Visibility.Visible;
      _convexHull.uxStackIcon.IsBorderVisible = false;
      _convexHull.UseIconBounds = ItemStack.Collapsed;

      RegenerateConvexHull();
    }

    /// <summary>
    /// Stack became expanded: when triggered from the handle, scales back by recorded scale over
    /// current scale, e.g. 1.0 / 0.25 gives 4.
    /// </summary>
    private void ExpandStack() {
      if (_groupHandle != null) RemoveGroupHandle();
      _convexHull.UseIconBounds = ItemStack.Collapsed;
      if (ItemStack.PeekScale != null && _onStackGroup) {
        // Unhooking OnSelectionScaled around this programmatic scale keeps the preview logic from
        // running for it.
        _selection.SelectionScaled -= OnSelectionScaled;
        var scale = ItemStack.PeekScale.Item2/ItemStack.Stack.First(item => item.GUID.Equals(ItemStack.PeekScale.Item1)).ScaleFactor;
        _selection.ScaleSelection(scale, null, null);
        _selection.SelectionScaled += OnSelectionScaled;
      }

      _convexHull.uxStackIcon.Visibility = Visibility.Hidden;
      _convexHull.uxStackIcon.IsBorderVisible = false;
      RegenerateConvexHull();
    }

    /// <summary>
    /// Scales the selection so its hull fits the icon: hull 400 by 300 shrunk by 20 gives 360 by
    /// 260, icon 64 by 64 grown by 20 gives 104 by 104, scale = min(104/360, 104/260) ≈ 0.29.
    /// </summary>
    private void ScaleSelectionToCollapsedScale() {
      var bounds = _convexHull.uxStackIcon.GetCornerCoordinates(VisualizationCanvas).GetBounds();
      var selectionBounds = _convexHull.HullPoints.Bounds;

      var margin = new Thickness(20);

      selectionBounds = selectionBounds.Shrink(margin);
      bounds = bounds.Enlarge(margin);

      var scale = Math.Min(bounds.Width/selectionBounds.Width, bounds.Height/selectionBounds.Height);

      _selection.SelectionScaled -= OnSelectionScaled;
      _selection.ScaleSelection(scale, null, null);
      _selection.SelectionScaled += OnSelectionScaled;
    }

    /// <summary>
    /// Reacts to stack changes: a new color rebuilds the style unless it already matches, a new
    /// title unmarks all other members, and Collapsed switches between collapse and expand.
    /// </summary>
    private void OnItemStackPropertyChanged(object sender, PropertyChangedEventArgs e) {
      if (e.PropertyName == "ColorID") {
        if (ItemStack.ColorID == VisualGroupStyle.ColorId) return;
        UpdateColorScheme();
      }
      else if (e.PropertyName == "TitleItemGUID") {
        foreach (var viewer in _selection.Selectables.Where(selectable => selectable is ViewerContainer).Cast<ViewerContainer>()) {
          if (!viewer.Item.GUID.Equals(ItemStack.TitleItemGUID)) {
            viewer.MetaViewer.Marked = false;
          }
        }
      }
      else if (e.PropertyName == "Collapsed") {
        if (ItemStack.Collapsed) {
          CollapseStack();
        }
        else {
          ExpandStack();
        }
      }
    }

    /// <summary>
    /// Membership changes rebuild the hull, except during touch, when the hull follows the gesture
    /// instead.
    /// </summary>
    private void OnStackCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
      if (_isTouchActive == false) {
        RegenerateConvexHull();
      }
    }

    /// <summary>
    /// Rebuilds the style from the stack's color and reapplies fill, outline and pen.
    /// </summary>
    private void UpdateColorScheme() {
      VisualGroupStyle = new VisualGroupStyle(ItemStack.ColorID);
      UpdateColorStyle();
      UpdateBorderStyle();
    }

    private void UpdateColorStyle() {
      if (_convexHull != null) {
        _convexHull.Stroke = VisualGroupStyle.Outline;
        _convexHull.Fill = VisualGroupStyle.Fill;
        _pin.PinBrush = VisualGroupStyle.Outline;
      }
    }

    private void UpdateBorderStyle() {
      if (_convexHull == null) return;
      if (Active) {
        _convexHull.PenStyle = _borderStyleActivated;
        _convexHull.StrokeThickness = _borderStyleActivated.Thickness;
      }
      else {
        _convexHull.PenStyle = _borderStyleNormal;
        _convexHull.StrokeThickness = _borderStyleNormal.Thickness;
      }
    }

    /// <summary>
    /// Uses the container-based smoother when the viewer has a ViewerContainer, otherwise one based
    /// on the item's own bounds.
    /// </summary>
    public void StartSmoother(MetaViewer viewer) {
      var container = viewer.MetaContainer as ViewerContainer;
      if (container != null) {
        StartSmoother(container);
      }
      else {
        StartSmoother(viewer.Item);
      }
    }
    /// <summary>
    /// No-op if the item is already smoothed or being edited. Otherwise the start bounds are the
    /// member's on-screen corners when available, falling back to ItemBounds.
    /// </summary>
    public void StartSmoother(ContentItem item) {

      if (GetSmoothingProxy(item) != null) return;
      if (_currentlyEditedViewer.Contains(item)) return;

      var newBounds = item.ItemBounds;

      var viewer = _selection.Selectables.FirstOrDefault(selectedViewer => selectedViewer.Item.GUID == item.GUID) as ViewerContainer;

      if (viewer != null) {
        var cornerCoordinates = viewer.GetCornerCoordinates(VisualizationCanvas);
        if (cornerCoordinates != null) {
          newBounds = cornerCoordinates.GetBounds();
        }
      }

      // Larger items ease for longer: 300 by 300 gives 180·300/150 = 360, while 100 by 100 gives
      // 120 and is raised to 180.
      var calculatedSmootherTime = (int)Math.Max(SMOOTHER_TIME * Math.Sqrt(item.Width * item.Height) / 150, SMOOTHER_TIME);
      var smoother = CreateSmoother(calculatedSmootherTime, newBounds);
      _smoothedViewers.Add(new ContentItemSmoothingProxy(item, newBounds), smoother);
    }

    /// <summary>
    /// Like the item overload but measured from the container's actual size; skipped until the
    /// viewer is loaded.
    /// </summary>
    public void StartSmoother(ViewerContainer container) {
      if (GetSmoothingProxy(container.Item) != null) return;
      if (_currentlyEditedViewer.Contains(container.Item)) return;
      if (container.MetaViewer.IsLoaded == false) return;

      var viewerBounds = container.GetCornerCoordinates(VisualizationCanvas)?.GetBounds() ?? container.Item.ItemBounds;

      var calculatedSmootherTime = (int)Math.Max(SMOOTHER_TIME * Math.Sqrt(container.ActualWidth * container.ActualHeight) / 150, SMOOTHER_TIME);
      var smoother = CreateSmoother(calculatedSmootherTime, viewerBounds);
      _smoothedViewers.Add(new ViewerContainerSmoothingProxy(container, viewerBounds), smoother);
    }

    /// <summary>
    /// Starts the clock when this will be the first smoother; the caller adds it to the dictionary
    /// right after.
    /// </summary>
    public Smoother CreateSmoother(int smoothingfactor, Rect viewerRect) {
      var smoother = new Smoother(DateTime.Now, viewerRect, smoothingfactor, SMOOTHER_TARGET_REACHED);

      if (_smoothedViewers.Count == 0) {
        _clock.Start();
      }

      return smoother;
    }

    private void UpdateSmootherTarget(MetaViewer viewer) {
      var container = viewer.MetaContainer as ViewerContainer;
      if (container != null) {
        UpdateSmootherTarget(container);
      }
      else {
        UpdateSmootherTarget(viewer.Item);
      }
    }

    /// <summary>
    /// Retargets an existing smoother to the item's current bounds; otherwise tries to start one,
    /// which still refuses edited items.
    /// </summary>
    private void UpdateSmootherTarget(ContentItem item) {
      var proxy = GetSmoothingProxy(item);
      if (proxy != null && !_currentlyEditedViewer.Contains(item)) {
        _smoothedViewers[proxy].TargetValue = item.ItemBounds;
      }
      else {
        StartSmoother(item);
      }
    }
    private void UpdateSmootherTarget(ViewerContainer container) {
      var allSmoothingProxy = GetSmoothingProxy(container.Item);
      if (allSmoothingProxy != null && !_currentlyEditedViewer.Contains(container.Item)) {
        var cornerCoordinates = container.GetCornerCoordinates(VisualizationCanvas);
        _smoothedViewers[allSmoothingProxy].TargetValue = cornerCoordinates != null ? cornerCoordinates.GetBounds() : container.Item.ItemBounds;

      }
      else {
        StartSmoother(container);
      }
    }

    /// <summary>
    /// Removing the last smoother stops the clock and re-opens the group handle, which UpdateVisual
    /// hides while animation runs.
    /// </summary>
    private void StopSmoother(ContentItem item) {
      var proxy = GetSmoothingProxy(item);
      if (proxy != null) {
        _smoothedViewers[proxy].Stop();
        _smoothedViewers.Remove(proxy);
        if (_smoothedViewers.Count == 0) {
          _clock.Stop();
          InitializeGroupHandle();
        }
      }
    }

    /// <summary>
    /// Linear search by reference equality on the proxy's target item.
    /// </summary>
    private ISmoothable GetSmoothingProxy(ContentItem contentItem) {
      foreach (var pair in _smoothedViewers) {
        if (pair.Key.Target == contentItem) {
          return pair.Key;
        }
      }

      return null;
    }

    private ISmoothable GetSmoothingProxy(MetaViewer viewer) {
      return viewer?.Item == null ? null : GetSmoothingProxy(viewer.Item);
    }

    /// <summary>
    /// An item being eased: Target names it, Bounds holds the current smoothed rectangle used for
    /// the hull.
    /// </summary>
    public interface ISmoothable {
      ContentItem Target { get; }
      Rect Bounds { get; set; }
    }

    public class ContentItemSmoothingProxy : ISmoothable {

      public ContentItemSmoothingProxy(ContentItem contentItem, Rect rect) {
        Target = contentItem;
        Bounds = rect;
      }

      public ContentItem Target { get; private set; }
      public Rect Bounds { get; set; }
    }

    public class ViewerContainerSmoothingProxy : ISmoothable {

      public ViewerContainerSmoothingProxy(ViewerContainer viewerContainer, Rect rect) {
        Target = viewerContainer.Item;
        ViewerContainer = viewerContainer;
        Bounds = rect;
      }

      public ViewerContainer ViewerContainer { get; private set; }
      public ContentItem Target { get; private set; }
      public Rect Bounds { get; set; }
    }

    /// <summary>
    /// Runs off the UI thread, so the update is posted to the dispatcher.
    /// </summary>
    private void OnClockElapsed(object sender, ElapsedEventArgs e) {      
      Dispatcher.BeginInvoke(new Action(UpdateVisual));      
    }

    /// <summary>
    /// One animation tick: refresh permanent targets, write smoothed bounds into proxies, rebuild
    /// the hull, then stop finished smoothers.
    /// </summary>
    private void UpdateVisual() {
      if (_convexHull == null) return;

      if (_smoothedViewers.Count == 0) {
        return;
      }

      RemoveGroupHandle();

      var finishedSmoothers = new List<ContentItem>();

      // Permanently smoothed viewers get a fresh target every tick; a container without corner
      // coordinates has its smoother stopped instead.
      foreach (var viewer in _registeredForPermanentSmoothing) {

        var proxy = GetSmoothingProxy(viewer);
        switch (proxy) {
          case ContentItemSmoothingProxy _:
            _smoothedViewers[proxy].TargetValue = viewer.Item.ItemBounds;
            break;
          case ViewerContainerSmoothingProxy containerProxy: {
            var cornerCoordinates = containerProxy.ViewerContainer.GetCornerCoordinates(VisualizationCanvas);
            if (cornerCoordinates == null) {
              finishedSmoothers.Add(containerProxy.ViewerContainer.Item);

            }
            
            else {
              _smoothedViewers[proxy].TargetValue = cornerCoordinates.GetBounds();
            }
            break;
          }
          default:
            continue;
        }
      }

      var currentlyEditedItemsOfGroup = CurrentlyEditedItemsOfGroup();

      // Edited items keep their proxy bounds unchanged on this tick.
      foreach (var pair in _smoothedViewers) {
        var contentItem = pair.Key.Target;

        if (contentItem != null &&  !currentlyEditedItemsOfGroup.Contains(contentItem)) {
          var newBounds = (Rect) pair.Value.SmoothedValue;
          pair.Key.Bounds = newBounds;
        }
      }

      RegenerateConvexHull();

      // Finished smoothers are collected and stopped after the loop, because StopSmoother removes
      // entries from the dictionary being enumerated.
      foreach (var pair in _smoothedViewers) {
        if(currentlyEditedItemsOfGroup.Contains(pair.Key.Target)) continue;
        if (pair.Value.TargetReached() && !_registeredForPermanentSmoothing.Any(viewer => viewer.Item.GUID.Equals(pair.Key.Target.GUID))) {
          finishedSmoothers.Add(pair.Key.Target);
        }
      }

      foreach (var item in finishedSmoothers) {
        StopSmoother(item);
      }
    }

    /// <summary>
    /// Items that have a smoother and whose viewer is in this group and in edit mode.
    /// </summary>
    private List<ContentItem> CurrentlyEditedItemsOfGroup() {
      List<ContentItem> ret = new List<ContentItem>();

      foreach (var proxy in _smoothedViewers.Keys) {
        var metaViewer = GetViewer(proxy.Target);
        if (metaViewer != null && metaViewer.EditMode) {
          ret.Add(metaViewer.Item);
        }
      }

      return ret;
    }

    /// <summary>
    /// Collects four corners per member and rebuilds the hull, then moves the handle, pin and
    /// connecting twines to match.
    /// </summary>
    private void RegenerateConvexHull() {
      // Drops the interim translation added by OnSelectionMoved, since the new points already
      // carry the real positions.
      RenderTransform = Transform.Identity;
      if (_convexHull != null) {
        var points = new List<Point>(_selection.Selectables.Count * 4);
        // Walks backwards so a RemoveElement call does not shift members not yet visited.
        for (var i = _selection.Selectables.Count - 1; i >= 0; i--) {
          var selectable = _selection.Selectables[i];

          // Corner source in order: eased smoother bounds, then live corners on the visualization
          // canvas, then the item's stored bounds.
          var cornerCoordinates = GetSmoothingProxy(selectable.Item)?.Bounds.GetCornerPoints() ?? selectable.GetCornerCoordinates(VisualizationCanvas) ?? selectable.Item.ItemBounds.GetCornerPoints();

          if (cornerCoordinates == null) {
            _selection.RemoveElement(selectable);
          }

          points.AddRange(cornerCoordinates);
        }

        _convexHull.ResetDataPoints(points);
      }

      UpdateGroupHandlePosition();
      UpdatePinPosition();
      Wall.uxTightTwineCanvas.Update(this);
    }

    public void RaiseViewerRippedOutOfGroupEvent(Group group, MetaViewer rippedViewer) {
      var args = new ViewerRippedOutOfGroupArgs(group, rippedViewer);
      if (ViewerRippedOutOfGroup != null) {
        ViewerRippedOutOfGroup(this, args);
      }
    }

    /// <summary>
    /// True as soon as any stylus point of the stroke falls inside the hull.
    /// </summary>
    public bool IsGroupHit(Stroke stroke) {
      if (_convexHull == null) {
        return false;
      }

      foreach (var point in stroke.StylusPoints) {
        if (_convexHull.HullPoints.Inside(point.ToPoint())) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Finds the entry in the list whose item equals the viewer's item; null entries are skipped
    /// and a null viewer matches nothing.
    /// </summary>
    private MetaViewer GetCorrespondingViewer(MetaViewer viewer, List<MetaViewer> fromList) {
      foreach (MetaViewer mv in fromList) {
        if (mv == null) continue;
        
        if (viewer?.Item?.Equals(mv.Item) == true) {
          return mv;
        }
      }

      return null;
    }

    private MetaViewer GetCorrespondingViewer(ContentItem item, List<MetaViewer> fromList) {
      foreach (MetaViewer mv in fromList) {
        if (mv == null) continue;
        
        if (item?.Equals(mv.Item) == true) {
          return mv;
        }
      }

      return null;
    }

    /// <summary>
    /// Member viewer for an item, or null if it is not in the group.
    /// </summary>
    private MetaViewer GetViewer(ContentItem item) {
      foreach (var viewer in ViewersInGroup) {
        if (viewer.Item.Equals(item)) {
          return viewer;
        }
      }

      return null;
    }

    /// <summary>
    /// Outside means no corner of the container, in this canvas's coordinates, lies inside the
    /// hull. With no hull it counts as inside; with no corners, as outside.
    /// </summary>
    private bool IsOutsideHull(MetaContainer container) {
      var isOutside = true;

      if (_convexHull == null) {
        return false;
      }

      var points = container.GetCornerCoordinates(this);

      if (points == null) {
        return true;
      }

      foreach (var point in points) {
        if (_convexHull.HullPoints.Inside(point)) {
          isOutside = false;
          break;
        }
      }
      return isOutside;
    }


    /// <summary>
    /// Adds a viewer once and starts its smoother; UpdateVisual will keep retargeting it and never
    /// treat it as finished.
    /// </summary>
    public void RegisterForPermanentSmoothing(MetaViewer viewer) {
      if (!_registeredForPermanentSmoothing.Contains(viewer)) {
        _registeredForPermanentSmoothing.Add(viewer);
        StartSmoother(viewer);
      }
    }

    /// <summary>
    /// After unregistering, the smoother runs on until its target is reached and then stops
    /// normally.
    /// </summary>
    public void UnregisterForPermanentSmoothing(MetaViewer viewer) {
      if (_registeredForPermanentSmoothing.Contains(viewer)) {
        _registeredForPermanentSmoothing.Remove(viewer);
      }
    }

    /// <summary>
    /// Turns a viewer into a full member; a hovering copy of the same item is dropped from the
    /// temporary list first.
    /// </summary>
    private void Add(MetaViewer viewer) {
      if (IsTemporaryViewerOfGroup(viewer)) {
        RemoveTemporarilyFromGroup(viewer);
      }

      viewer.SetGrouped(ItemStack);
      _selection.AddElement(GetSelectable(viewer.Item));

      MetaContainerTransformationRoutedEvents.AddTransformationStartingHandler(OnContainerTransformationStarting,
        viewer.MetaContainer);
      MetaContainerTransformationRoutedEvents.AddTransformationChangedHandler(OnContainerTransformationChanged,
        viewer.MetaContainer);
      MetaContainerTransformationRoutedEvents.AddTransformationCompletedHandler(OnContainerTransformationCompleted,
        viewer.MetaContainer);
      // Any hull change reported by the image presenter rebuilds the group hull.
      viewer.AddHandler(ImagePresenter.HullChangedEvent, new RoutedEventHandler((s, a) => {
        RegenerateConvexHull();
      }));
      _convexHullBehavior?.AttachChild(viewer.MetaContainer);

      var container = viewer.MetaContainer as ViewerContainer;
      if (null != container) {
        container.PropertyChanged += OnViewerContainerPropertyChanged;
      }

      viewer.EditModeChanged += OnEditStateChanged;
      viewer.ViewerSizeChanged += OnViewerSizeChanged;
    }

    /// <summary>
    /// A container moved by something other than a direct touch is eased toward its new place.
    /// </summary>
    private void OnViewerContainerPropertyChanged(object sender, PropertyChangedEventArgs e) {
      if( _isTouchActive) return;
      if (e.PropertyName == "Position") {
        var container = sender as ViewerContainer;

        if (container != null) {
          StartSmoother(container);
        }
        
      }
    }

    #endregion
  }
}
