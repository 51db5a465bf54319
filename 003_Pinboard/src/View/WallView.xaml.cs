/*
 * Hosts the pinboard wall: it turns the view model's items, stacks and connections into viewer
 * containers, groups and twines on its canvases, and routes touch, ink, drag-and-drop and
 * clipboard input back into view-model calls. The constructor builds the selection, group,
 * active-status and meta-stroke managers over the named canvases and subscribes to routed
 * transformation events, so a dragged item can raise over, off and dropped events on groups or
 * other items through the per-device _currentlyOver map. When the view model is updated, the
 * canvas is rebuilt: old viewers are disposed, one container is created per item and one group per
 * stack, and active connections are drawn after layout has run. Collection-changed handlers keep
 * the canvases in step afterwards, and SetZIndex keeps landmarks, manipulated items and edited
 * items stacked above the rest. Many edits run inside per-user HistoryManager batches so undo
 * treats one gesture as one step.
 */
using InputFramework;
using InputFramework.MultiUserControls.Controls;
using InputFramework.MultiUserControls.Controls.BackgroundLayer;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using InputFramework.WPFDevices.PreProcessing;
using Microsoft.Surface.Presentation;
using PixelLab.Common;
using Pinboard.DataModel;
using Pinboard.Export;
using Pinboard.Import;
using Pinboard.Interop;
using Pinboard.MindMap;
using Pinboard.MindMap.View;
using Pinboard.Properties;
using Pinboard.Undo;
using Pinboard.Utilities;
using Pinboard.View.Connect;
using Telemetry;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.SystemInfo;
using InputFramework.MultiUserControls.Resources.i18n;
using System.Windows;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Pinboard.Interop.Importer;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;
using System.ComponentModel;
using System;
using Ink = InputFramework.MultiUserControls.Ink;
using FeedbackMessages = InputFramework.MultiUserControls.Dialogs.FeedbackWindow.FeedbackMessages;

namespace Pinboard.View
{
    /// <summary>
    /// Interaction logic for WallView.xaml
    /// </summary>
    public partial class WallView : MetaView
    {
        /// <summary>
        /// Backs the clear button of each PasteMenu built in PasteFromClipboard; its CanExecute and
        /// Execute handlers are attached only in OnWallViewLoaded.
        /// </summary>
        private readonly DelegateCommand ClearClipboardCommand = new DelegateCommand();
        /// <summary>
        /// Backs the paste button of each PasteMenu; its handlers, CanPaste and StartPaste, are
        /// attached in OnWallViewLoaded.
        /// </summary>
        private readonly DelegateCommand PasteCommand = new DelegateCommand();

        /// <summary>
        /// Created in the constructor before _groupManager, because the group manager receives this
        /// manager's CancelActiveSelection as a callback.
        /// </summary>
        private SelectionManager _selectionManager;
        private GroupManager _groupManager;
        private ActiveStatusManager _activeStatusManager;
        private MetaStrokeController _metaStrokeController;

        /// <summary>
        /// The clipboard timer only ever sets this to true; it returns to false only in
        /// StartPaste's finally block and in StartClearClipboard. PasteFromClipboard shows a menu
        /// only while it is true and the clipboard is still droppable at that moment.
        /// </summary>
        private bool _clipboardDataAvailable;

        /// <summary>
        /// Maps each device to the drop target its dragged viewer is currently over. An entry is
        /// added when ViewerOver is raised and removed when ViewerOff or ViewerDropped is raised,
        /// so each target gets matching enter and leave events.
        /// </summary>
        private Dictionary<WPFTouchPointDevice, IDroppingTarget> _currentlyOver = new Dictionary<WPFTouchPointDevice, IDroppingTarget>();
        private Dictionary<TouchDevice, InkViewer> _virtualCapture = new Dictionary<TouchDevice, InkViewer>();

        private Point _overviewDown;
        private DateTime _overviewDownTime = DateTime.MinValue;
        /// <summary>
        /// Screen position and time of the last mouse single tap that did not complete a double
        /// tap; OnSingleTap compares the next tap against both. The default time makes the very
        /// first tap count as a first tap.
        /// </summary>
        private Point _lastSingleTapPosition;
        private DateTime _lastSingleTapTime;

        /// <summary>
        /// Content-space-to-wall transform captured at the end of the previous
        /// OnContentTransformChanged run; it is null until that handler first runs, so the first
        /// run only records it.
        /// </summary>
        private Transform _prevContentSpaceToWallTransform;

        #region DependencyProperties

        /// <summary>
        /// Each change resizes uxPageBackground's viewport to the new item's Width and Height;
        /// setting null leaves the viewport as it was.
        /// </summary>
        public static readonly DependencyProperty BackgroundSourceProperty = DependencyProperty.Register(
            "BackgroundSource", typeof(InkItem), typeof(WallView),
            new PropertyMetadata(null, OnBackgroundSourceChanged));

        /// <summary>
        /// Defaults to null and stays null until OnViewModelInitializedOrUpdated creates the
        /// instance; code running before that must not dereference it.
        /// </summary>
        public static readonly DependencyProperty PageManagerProperty = DependencyProperty.Register(
            "PageManager", typeof(PageManager), typeof(WallView), new PropertyMetadata(null));

        /// <summary>
        /// Reassigned from the data model's Background collection on every view-model initialize or
        /// update.
        /// </summary>
        public static readonly DependencyProperty BackgroundItemsProperty = DependencyProperty.Register(
            "BackgroundItems", typeof(ObservableCollection<ContentItem>), typeof(WallView),
            new UIPropertyMetadata(null));

        /// <summary>
        /// Inherits down the visual tree, so children read the wall's read-only state. Ink input
        /// follows the wall's own state, as it does on an overview mode change.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.RegisterAttached(
                "IsReadOnly", typeof(bool), typeof(WallView),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits, (d, e) =>
                {
                    // With inheritance the callback can run for any element whose inherited value
                    // changes; the type test limits the ink update to the WallView itself.
                    if (d is WallView wall)
                    {
                        // Comparing with != true treats a null PageManager as overview off, so
                        // before the first view-model load ink input depends only on read-only.
                        MainWindow.Instance.InkInputManager.IsEnabled = wall.PageManager?.OverviewModeEnabled != true && !wall.IsReadOnly;
                    }
                }));

        #endregion

        /// <summary>
        /// The parameter object is expected to be a FrameworkElement whose DataContext is a
        /// ContentItem from a search result list; its handlers are attached on Loaded.
        /// </summary>
        public DelegateCommand NavigateToItemCommand { get; set; } = new DelegateCommand();

        public WallView()
        {
            // Assigned in the constructor because the property is getter-only, and before
            // InitializeComponent runs. The view-model call sits inside a batch so moving an item
            // out of the background is one undo step; the command cannot execute while the wall is
            // read-only.
            ToForegroundCommand = new DelegateCommand(p =>
                {
                    var droppedItem = (ContentItem)p.ParameterObject;
                    HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
                    ViewModel.ToForeground(droppedItem);
                    HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
                    // p.Device is cast with as, so a device that is not a WPFTouchPointDevice is
                    // passed on as null.
                    SelectionManager.SelectSingleItem(p.Device as WPFTouchPointDevice, GetSelectable(droppedItem));
                    TelemetryHelper.Instance.TrackEvent(TelemetryEvents.Command_ItemFromBackgroundToForeground);
                }, _ => !IsReadOnly);

            // The managers built below receive the named canvases (uxItemCanvas, uxGroupCanvas and
            // the others), which exist only after InitializeComponent, so this call must stay
            // ahead of them.
            InitializeComponent();
            // XAML bindings resolve against the view's own properties such as PageManager,
            // BackgroundItems and the commands.
            DataContext = this;
            Loaded += OnWallViewLoaded;

            // These bubbling handlers see only touches that reach the wall itself;
            // OnTouchDownOnEmptyArea raises a touched group, the move and up handlers have empty
            // bodies.
            TouchDown += OnTouchDownOnEmptyArea;
            TouchMove += OnTouchDragOnEmptyArea;
            TouchUp += OnTouchUpOnEmptyArea;
            // Preview (tunnelling) touch-down runs before any child sees the touch, so paste menus
            // close on every touch that is not inside a PasteMenu.
            PreviewTouchDown += OnPreviewTouchDown;

            Drop += OnDrop;
            DragEnter += OnDragEnterAndOver;
            DragOver += OnDragEnterAndOver;

            // Added before OnViewModelInitializedOrUpdated on the same event; with an ordinary
            // multicast event the canvas rebuild runs before the page manager is reset and the
            // group callbacks are reassigned.
            ViewModelUpdated += OnViewModelUpdated;

            _activeStatusManager = new ActiveStatusManager();

            // GetSelectable is the shared item-to-selectable mapping: stacks resolve to their
            // Group, other items to their ViewerContainer.
            _selectionManager = new SelectionManager(uxItemCanvas, uxGroupCanvas, uxSelectionCanvas, uxContextMenuCanvas, GetSelectable);
            _groupManager = new GroupManager(uxGroupCanvas, uxContextMenuCanvas, uxContentSpace, uxWallView, _selectionManager.CancelActiveSelection, GetSelectable);
            PinManager = new PinManager();

            // Strokes drawn on uxMetaStrokeContainer are reported through these events: a stroke
            // turned into ink goes to OnMetaStrokeCreateInkInput, a scratch-out to
            // OnMetaStrokeScratchOutGesture, each new stroke to OnMetaStrokeStarted, and an
            // encircle selection is only logged.
            _metaStrokeController = new MetaStrokeController(uxMetaStrokeContainer, _selectionManager);
            _metaStrokeController.CreateInkInput += OnMetaStrokeCreateInkInput;
            _metaStrokeController.ScratchOutGesture += OnMetaStrokeScratchOutGesture;
            _metaStrokeController.StrokeStarted += OnMetaStrokeStarted;
            _metaStrokeController.SelectionCreated += delegate
                { TelemetryHelper.Instance.TrackGestureEvent(GestureEvents.Gesture_Encircle); };

            AddHandler(MetaViewer.RequestToBeSelectedEvent, new RoutedEventHandler(OnRequestToBeSelected));
            AddHandler(MetaViewer.EditModeChangedEvent, new RoutedEventHandler(OnMetaViewerEditModeChanged));

            // Both GetHitMindMapItem overloads, point-based and geometry-based, are handed over as
            // hit-testing callbacks for mind-map linking.
            MindMapManager.Instance.SetupMindMapManager(
                GetHitMindMapItem, GetHitMindMapItem, GetViewerContainer, uxMindMapTwineCanvas, this);

            // Routed transformation events bubble up from any MetaContainer on the wall, which
            // lets one set of handlers track every drag for z-order and drop targets.
            AddHandler(MetaContainerTransformationRoutedEvents.TransformationCompletedEvent, new RoutedEventHandler(OnMetaContainerTransformationCompleted));
            AddHandler(MetaContainerTransformationRoutedEvents.TransformationStartingEvent, new RoutedEventHandler(OnMetaContainerTransformationStarting));
            AddHandler(MetaContainerTransformationRoutedEvents.TransformationChangedEvent, new RoutedEventHandler(OnMetaContainerTransformationChanged));
            
            // Single taps on the stroke layer drive double-click text creation, the paste menu,
            // background-item selection and deactivating the device's viewer.
            InputFramework.WPFDevices.PreProcessing.PreProcessor.AddSingleTapEventHandler(uxMetaStrokeContainer, OnSingleTap);

            // Each stroke added to the stroke layer gets its stylus tip scaled by
            // InkAndTextViewModel.EditScaleFactor.
            uxMetaStrokeContainer.Strokes.CollectionChanged += OnMetaStrokesCollectionChanged;

            ViewModelInitialized += OnViewModelInitializedOrUpdated;
            ViewModelUpdated += OnViewModelInitializedOrUpdated;

            uxMindMapTwineCanvas.GetViewerContainer = GetViewerContainer;

            // An undo from the app menu also cancels the current device's active selection.
            ViewModelManager.Instance.AppMenuUndo.ExecuteTargets += OnUndo;
        }

        /// <summary>
        /// Returns null when the item has no container on the item canvas or its container is a
        /// different MetaContainer type.
        /// </summary>
        private ViewerContainer GetViewerContainer(ContentItem contentItem)
        {
            return GetContainer(contentItem) as ViewerContainer;
        }

        /// <summary>
        /// Point must be in uxItemCanvas coordinates. Finds the topmost container under it,
        /// skipping the moved item's own container, and returns that container's item only when it
        /// is a mind-map item; any other hit, or no hit, yields null.
        /// </summary>
        private ContentItem GetHitMindMapItem(ContentItem movedContentItem, Point position)
        {
            var movedMetaViewer = GetViewer(movedContentItem);
            // Without a viewer there is no container to exclude from the hit test, so nothing is
            // looked up.
            if (movedMetaViewer == null)
            {
                return null;
            }

            ContentItem connectableContentItem = null;
            var connectableMetaViewer = ItemCanvasHitTest(movedMetaViewer, position)?.MetaViewer;
            if (connectableMetaViewer != null)
            {
                var connectableContentItemByMetaViewer = GetContentItem(connectableMetaViewer);
                connectableContentItem = connectableContentItemByMetaViewer != null &&
                                         SemanticTypes.IsMindmapItem(connectableContentItemByMetaViewer)
                                             ? connectableContentItemByMetaViewer
                                             : null;
            }

            return connectableContentItem;
        }

        /// <summary>
        /// Same as the point overload, but the first visual intersecting the geometry decides,
        /// again skipping the moved item's own container and returning only mind-map items.
        /// </summary>
        private ContentItem GetHitMindMapItem(ContentItem movedContentItem, Geometry geometry)
        {
            var movedMetaViewer = GetViewer(movedContentItem);
            if (movedMetaViewer == null)
            {
                return null;
            }

            ContentItem connectableContentItem = null;

            Visual hit = null;
            VisualTreeHelper.HitTest(
                uxItemCanvas,
                o =>
                {
                    // Skipping the moved container together with its children keeps the item being
                    // dragged from hitting itself; invisible and non-hit-testable elements are
                    // skipped the same way.
                    if (o is UIElement uiElement && (!uiElement.IsVisible || !uiElement.IsHitTestVisible ||
                                                     uiElement == movedMetaViewer.MetaContainer))
                    {
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                    }

                    return HitTestFilterBehavior.Continue;
                },
                result =>
                {
                    hit = result.VisualHit as Visual;
                    // WPF reports hits from the top of the z-order down, so stopping at the first
                    // result keeps the topmost visual that passed the filter.
                    return HitTestResultBehavior.Stop;
                },
                new GeometryHitTestParameters(geometry));
            var connectableMetaViewer =
                ((MetaContainer)hit.GetFirstParentOfType(typeof(MetaContainer)))?.MetaViewer;
            if (connectableMetaViewer != null)
            {
                var connectableContentItemByMetaViewer = GetContentItem(connectableMetaViewer);
                connectableContentItem = SemanticTypes.IsMindmapItem(connectableContentItemByMetaViewer)
                                             ? connectableContentItemByMetaViewer
                                             : null;
            }

            return connectableContentItem;
        }

        /// <summary>
        /// InitializePageManager must run first, because the next line reads PageManager, which is
        /// null before the first call. The group-manager lambdas read ViewModel on every call, so
        /// they always act on the current view model.
        /// </summary>
        private void OnViewModelInitializedOrUpdated(object sender, EventArgs e)
        {
            InitializePageManager();
            ExportHandler.Instance.PageTransform = PageManager.ViewTransform;

            PinManager.SetConnectionModel(ViewModel.DataModel.Connections);
            
            uxOverviewOverlay.PageManager = uxPageNumbers.PageManager = ViewModel.PageManagerVM;
            
            BackgroundItems = ViewModelManager.Instance.DataModel.Background;

            _groupManager.PileItems = (a, b) => ViewModel.PileItems(a, b);
            _groupManager.RipItemOutOfStack = (a, b) => ViewModel.RipItemOutOfStack(a, b);
        }

        /// <summary>
        /// The first call creates the PageManager, subscribes to its overview-mode event, enables
        /// manipulation on uxRoot and hands it to the group manager; later calls only reset the
        /// existing instance, so the subscription is made exactly once.
        /// </summary>
        private void InitializePageManager()
        {
            // initialize pagemanager if not done already
            if (PageManager == null)
            {
                PageManager = new PageManager(this, MainWindow.Instance, true);
                PageManager.OverviewModeChanged += OnOverviewModeChanged;

                uxRoot.IsManipulationEnabled = true;

                _groupManager.PageManager = PageManager;
            }
            else
            {
                PageManager.Reset();
            }
        }

        /// <summary>
        /// Entering overview closes paste menus; ink input is on only when neither overview nor
        /// read-only is active, the overlay shows only in overview, ink viewers re-render their
        /// textures and the view model resets its pages.
        /// </summary>
        private void OnOverviewModeChanged(object sender, EventArgs e)
        {
            if (PageManager.OverviewModeEnabled)
            {
                RemovePasteMenu();
            }

            MainWindow.Instance.InkInputManager.IsEnabled = !PageManager.OverviewModeEnabled && !IsReadOnly;
            uxOverviewOverlay.Visibility = PageManager.OverviewModeEnabled ? Visibility.Visible : Visibility.Collapsed;
            ForceInkViewerTextureUpdate();

            ViewModel.ResetPages();
        }

        /// <summary>
        /// Starts a one-second clipboard poll and runs one check at once, so the paste state is
        /// known without waiting for the first tick; the command handlers are attached here as
        /// well.
        /// </summary>
        private void OnWallViewLoaded(object sender, RoutedEventArgs e)
        {
            var clipboardChecker = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000) };
            clipboardChecker.Tick += OnClipboardCheckerTick;
            clipboardChecker.Start();

            OnClipboardCheckerTick(this, new EventArgs());

            ClearClipboardCommand.CanExecuteTargets += CanClearClipboard;
            ClearClipboardCommand.ExecuteTargets += StartClearClipboard;

            PasteCommand.CanExecuteTargets += CanPaste;
            PasteCommand.ExecuteTargets += StartPaste;

            NavigateToItemCommand.CanExecuteTargets += CanNavigateToItem;
            NavigateToItemCommand.ExecuteTargets += NavigateToItem;
        }

        /// <summary>
        /// Enabled only when the parameter's DataContext is a ContentItem whose GUID the current
        /// view model still finds on the wall.
        /// </summary>
        private bool CanNavigateToItem(CommandParameterObject arg)
        {
            var searchResultListItemView = arg.ParameterObject as FrameworkElement;
            if (searchResultListItemView?.DataContext is ContentItem searchResultListItem)
            {
                return ViewModel.GetContentItemByGUID(searchResultListItem.GUID) != null;
            }

            return false;
        }

        /// <summary>
        /// Moves the screen that shows the search result so it looks at the matching wall item,
        /// then, unless the wall is read-only, opens the item's collapsed stack or selects the
        /// item.
        /// </summary>
        private void NavigateToItem(CommandParameterObject obj)
        {
            if (obj.ParameterObject is FrameworkElement searchResultListItemView)
            {
                // Find the corresponding item on the wall by GUID
                if (searchResultListItemView.DataContext is ContentItem searchResultListItem)
                {
                    var itemOnWall = ViewModel.GetContentItemByGUID(searchResultListItem.GUID);
                    if (itemOnWall != null)
                    {
                        // Item positions are stored in item-canvas coordinates; PageManager
                        // navigation takes wall coordinates.
                        var position = uxItemCanvas.TranslatePoint(itemOnWall.Position, this);

                        // Get the Screen from the WorldPosition of the listItem.
                        var screenPos = searchResultListItemView.PointToScreen(new Point(0, 0));

                        // Create the screen point relative to the wall.
                        var screenWallViewPos = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformFromDevice.Transform(screenPos);

                        // A null result means the view has no presentation source, and then no
                        // navigation happens.
                        if (screenWallViewPos != null)
                        {
                            // The screen is chosen from where the search result list item sits, so
                            // the screen the user searched on is the one that moves.
                            var itemScreen = Screens.GetScreenAt(screenWallViewPos.Value);

                            PageManager.NavigateScreenTo(position, itemScreen);

                            if (!IsReadOnly)
                            {
                                // If the item is in a stack, expand it.
                                var group = GroupManager.GetGroup(itemOnWall);
                                // An item inside a collapsed stack is reached by activating its
                                // group; every other item is selected directly.
                                if (group != null && group.ItemStack.Collapsed)
                                {
                                    GroupManager.ActivateGroup(UserContext.CurrentDevice, group);
                                }
                                else
                                {
                                    SelectionManager.SelectItems(UserContext.CurrentDevice, new[] { itemOnWall });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a paste menu at the tap when the timer has seen clipboard data and the clipboard
        /// is still droppable now, and returns true so the tap counts as handled. The paste itself
        /// happens only when the menu's PasteCommand runs StartPaste.
        /// </summary>
        private bool PasteFromClipboard(Point screenPosition, TouchDevice device)
        {
            if (_clipboardDataAvailable && DroppedItem.CanDropViaClipboard())
            {
                var wallViewPoint = this.AccuratePointFromScreen(screenPosition);

                PasteMenu pasteClipboardMenu = new PasteMenu(PasteCommand, ClearClipboardCommand);
                // The menu starts Collapsed; RemovePasteMenu removes only menus whose Visibility
                // is Visible.
                pasteClipboardMenu.Visibility = Visibility.Collapsed;

                // Scales apply before the translation, so the menu scales around its own origin
                // and its top-left lands on the tap point; with a UIScaleFactor of 1.5 the menu is
                // drawn at 0.8 × 1.5 = 1.2 times its base size.
                var pasteMenuTransformGroup = new TransformGroup();
                pasteMenuTransformGroup.Children.Add(new ScaleTransform(0.8, 0.8)); // make is smaller since it has a base size that does not fit to our apps
                pasteMenuTransformGroup.Children.Add(new ScaleTransform(Settings.Default.UIScaleFactor, Settings.Default.UIScaleFactor));

                pasteMenuTransformGroup.Children.Add(new TranslateTransform(wallViewPoint.X, wallViewPoint.Y));

                pasteClipboardMenu.RenderTransform = pasteMenuTransformGroup;

                uxMenuCanvas.Children.Add(pasteClipboardMenu);
                return true;
            }

            return false;
        }

        public InkItem BackgroundSource
        {
            get { return (InkItem)GetValue(BackgroundSourceProperty); }
            set { SetValue(BackgroundSourceProperty, value); }
        }

        /// <summary>
        /// The viewport is set in absolute units from the item's size, so the background tile
        /// repeats at the item's own dimensions.
        /// </summary>
        private static void OnBackgroundSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wallView = (WallView)d;
            if (wallView.BackgroundSource != null)
            {
                wallView.uxPageBackground.Viewport = new Rect(0, 0, wallView.BackgroundSource.Width, wallView.BackgroundSource.Height);
            }
        }

        /// <summary>
        /// The setter is private; only InitializePageManager assigns it.
        /// </summary>
        public PageManager PageManager
        {
            get { return (PageManager)GetValue(PageManagerProperty); }
            private set { SetValue(PageManagerProperty, value); }
        }

        public ObservableCollection<ContentItem> BackgroundItems
        {
            get { return (ObservableCollection<ContentItem>)GetValue(BackgroundItemsProperty); }
            set { SetValue(BackgroundItemsProperty, value); }
        }

        public static void SetIsReadOnly(DependencyObject element, bool value)
        {
            element.SetValue(IsReadOnlyProperty, value);
        }

        public static bool GetIsReadOnly(DependencyObject element)
        {
            return (bool)element.GetValue(IsReadOnlyProperty);
        }

        /// <summary>
        /// Reads the inherited attached value, so a wall placed under a read-only ancestor reports
        /// read-only without being set itself.
        /// </summary>
        public bool IsReadOnly
        {
            get { return GetIsReadOnly(this); }
            set { SetIsReadOnly(this, value); }
        }

        public GroupManager GroupManager
        {
            get { return _groupManager; }
        }

        public SelectionManager SelectionManager
        {
            get { return _selectionManager; }
        }

        public DelegateCommand ToForegroundCommand { get; }

        public PinManager PinManager { get; set; }

        /// <summary>
        /// Each new stroke first clears the current user's active viewer, any connection handle of
        /// the current device and an idle group. Then the pen is widened by the scale MatrixHelper
        /// reports for the item-canvas-to-source transform: with a factor of 2 a 3-unit pen becomes
        /// 6 units wide.
        /// </summary>
        private void OnMetaStrokeStarted(object sender, MetaStrokeEventArgs e)
        {
            _activeStatusManager.SetViewerInactive(UserContext.CurrentUser);
            ConnectionHandleManager.Instance.RemoveConnectionHandle(UserContext.CurrentDevice);
            GroupManager.SetGroupInactiveIfNoInteraction(UserContext.CurrentDevice);

            // Scale inking according to item scale
            var transform = uxItemCanvas.TransformToVisual(e.OriginalSource) as Transform;
            var scaleFactor = MatrixHelper.GetScaleFactor(transform.Value);
            e.Stroke.DrawingAttributes.Width *= scaleFactor;
            e.Stroke.DrawingAttributes.Height *= scaleFactor;
        }

        /// <summary>
        /// Turns a finished stroke into an ink note. The batch begun here is not ended in this
        /// method; it stays open while the note is edited and is closed by a later EndBatch, such
        /// as the one in OnSingleTap.
        /// </summary>
        private void OnMetaStrokeCreateInkInput(object sender, MetaStrokeEventArgs args)
        {
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

            // The stroke arrives in the coordinates of the element it was drawn on; mapping it
            // into item-canvas coordinates keeps the new ink item where it was drawn.
            var transform = (Transform)args.OriginalSource.TransformToVisual(uxItemCanvas);

            var deepStroke = args.Stroke; 
            deepStroke.Transform(transform.Value, true);

            var inkItem = InkAndTextViewModel.CreateInkItemFromStroke(deepStroke);
            // Edit mode is set before the item is added to the view model, so it is already in
            // edit mode when its viewer is created.
            inkItem.EditMode = true;
            
            ViewModel.AddInkItem(inkItem);

            // Only the item canvas is searched; if no viewer exists yet, activation is skipped.
            var viewer = GetViewer(inkItem, uxItemCanvas.Children);
            if (viewer != null)
            {
                SetViewerActive(UserContext.CurrentDevice, viewer);
            }

            args.Handled = true;
        }

        /// <summary>
        /// Only Add actions are handled. The uniform scale is multiplied onto each new stroke's
        /// existing tip transform; with an EditScaleFactor of 2 a round tip becomes twice as large.
        /// </summary>
        private void OnMetaStrokesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                Matrix editModeTransform = new Matrix();
                editModeTransform.Scale(InkAndTextViewModel.EditScaleFactor, InkAndTextViewModel.EditScaleFactor);
                e.NewItems.Cast<Ink.Stroke>().ToList().ForEach(s => s.DrawingAttributes.StylusTipTransform *= editModeTransform);
            }
        }

        /// <summary>
        /// Only the first matching category is acted on, in this order: permanent connections
        /// crossed by the stroke are removed; otherwise crossed mind-map edges are detached;
        /// otherwise crossed groups are broken up; otherwise crossed notes are deleted. All of it
        /// happens inside one history batch closed at the end.
        /// </summary>
        private void OnMetaStrokeScratchOutGesture(object sender, MetaStrokeScratchOutEventArgs args)
        {
            HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);

            // The stroke is brought into wall coordinates once and then mapped again into each
            // twine canvas's coordinates for their crossing tests.
            var deepStroke = TransformStroke(args.OriginalSource, args.Stroke);

            var crossedConnections = uxTightTwineCanvas.GetCrossedConnections(InkUtilities.DeepStrokeTransform(deepStroke, this, uxTightTwineCanvas));
            var crossedMindMapEdges = uxMindMapTwineCanvas.GetCrossedConnections(InkUtilities.DeepStrokeTransform(deepStroke, this, uxMindMapTwineCanvas));
            if (crossedConnections.Any())
            {
                TelemetryHelper.Instance.TrackGestureEvent(GestureEvents.Gesture_Scratchout_Connection);
                foreach (Connection connection in crossedConnections)
                {
                    ViewModel.RemoveConnectionBetween(connection.ActualOrigin, connection.ActualTarget);
                }

                args.Handled = true;
            }
            else if (crossedMindMapEdges.Any())
            {
                // For each crossed edge the end item loses its parent; if it has no children left
                // it turns back into a normal item with its parent-edge styling reset to -1 and
                // null. The loop stops at the first edge whose End is not a ViewerContainer,
                // leaving later edges unchanged.
                foreach (MindMapEdge edge in crossedMindMapEdges)
                {
                    if (edge.End is not ViewerContainer viewerContainer)
                    {
                        break;
                    }

                    viewerContainer.Item.Parent = null;
                    if (!viewerContainer.ChildNodes.Any())
                    {
                        viewerContainer.Item.SemanticType = SemanticTypes.Normal;
                        viewerContainer.Item.ParentEdgeColorID = -1;
                        viewerContainer.Item.ParentEdgeDashStyleID = -1;
                        viewerContainer.Item.ParentEdgeStyleID = -1;
                        viewerContainer.Item.ParentEdgeTargetIcon = null;
                        viewerContainer.Item.ParentEdgeOriginIcon = null;
                    }
                }

                args.Handled = true;
            }
            else
            {
                // Crossed groups are tested on the wall-space stroke; each crossed group's stack
                // is taken apart by the view model.
                var crossedGroups = GroupManager.GetCrossedGroups(deepStroke);
                
                if (crossedGroups.Count > 0)
                {
                    TelemetryHelper.Instance.TrackGestureEvent(GestureEvents.Gesture_Scratchout_Group);

                    foreach(Group group in crossedGroups)
                    {
                        ViewModel.DisintegrateStack(group.ItemStack);
                    }

                    args.Handled = true;
                }
                else
                {
                    var crossedItems = CrossedItems(deepStroke);
                    if (crossedItems.Count > 0)
                    {
                        TelemetryHelper.Instance.TrackGestureEvent(GestureEvents.Gesture_Scratchout_Note);
                        var candidates = new List<MetaViewer>();
                        foreach (ContentItem item in crossedItems)
                        {
                            var metaViewer = GetViewer(item, uxItemCanvas.Children);
                            // Grouped viewers are left out here, so a scratch-out over a group
                            // member never removes that member alone.
                            if (!_groupManager.IsInExistingGroup(metaViewer)) // Important: Do not remove groups via stroke delete gesture
                            {
                                candidates.Add(metaViewer);
                            }
                        }

                        // With DeleteMultiplePostits every candidate is killed with Kill(true);
                        // otherwise only the topmost non-overlapping candidates are killed, with
                        // Kill(false).
                        if (Settings.Default.DeleteMultiplePostits)
                        {
                            foreach (MetaViewer viewer in candidates)
                            {
                                viewer.Kill(true);
                            }
                        }
                        else
                        {
                            List<MetaViewer> viewerList = new List<MetaViewer>();

                            // Sorting ascending by ZIndex and reversing leaves the topmost first,
                            // so the greedy pass below keeps the top note of any overlap. Example:
                            // A at z 5 overlaps B at z 3, C at z 1 overlaps neither: A is kept, B
                            // is skipped, C is kept.
                            candidates.Sort((viewer1, viewer2) =>
                                            Panel.GetZIndex(viewer1.MetaContainer).CompareTo(
                                                Panel.GetZIndex(viewer2.MetaContainer)));
                            candidates.Reverse();

                            foreach (MetaViewer viewer in candidates)
                            {
                                bool intersectsAnyItem = false;
                                foreach (MetaViewer passedViewer in viewerList)
                                {
                                    // Bounds are built from each item's stored Position, Width and
                                    // Height.
                                    Rect passedItemRect = new Rect(passedViewer.Item.Position,
                                                                   new Point(
                                                                             passedViewer.Item.Position.X +
                                                                             passedViewer.Item.Width,
                                                                             passedViewer.Item.Position.Y +
                                                                             passedViewer.Item.Height));
                                    Rect itemRect = new Rect(viewer.Item.Position,
                                                             new Point(viewer.Item.Position.X + viewer.Item.Width,
                                                                       viewer.Item.Position.Y + viewer.Item.Height));

                                    // Rect.IntersectsWith also returns true for rectangles that
                                    // only share an edge, so touching notes count as overlapping.
                                    if (passedItemRect.IntersectsWith(itemRect))
                                    {
                                        intersectsAnyItem = true;
                                    }
                                }

                                if (!intersectsAnyItem)
                                {
                                    viewerList.Add(viewer);
                                }
                            }

                            foreach (MetaViewer viewer in viewerList)
                            {
                                viewer.Kill(false);
                            }
                        }

                        args.Handled = true;
                    }

                    // Any scratch-out that reaches this branch is marked handled, even when it
                    // crossed nothing.
                    args.Handled = true;
                }
            }

            // Closes the batch opened at the top, so every removal from one gesture undoes as a
            // single step.
            HistoryManager.Instance.EndBatch(UserContext.CurrentUser);
        }

        /// <summary>
        /// Ignores taps while read-only. For a mouse, two taps within the system double-click time
        /// and pixel threshold create a text note at the tap and stop. Otherwise, outside overview
        /// and page animations, the tap closes paste menus, then either opens a new paste menu or
        /// selects a background item, deactivates the device's viewer and ends the user's open
        /// history batch.
        /// </summary>
        private void OnSingleTap(object sender, SingleTapRoutedEventArgs e)
        {
            if (IsReadOnly)
            {
                return;
            }

            if (e.Device.IsMouseDevice())
            {
                var now = DateTime.Now;
                var position = e.PointScreen;

                // If the double-click time is 500 ms, taps at 0 ms and 300 ms close together
                // create a note, while taps at 0 ms and 700 ms make the second one the new first
                // tap. The stored first tap is not reset after a note is created, so a third tap
                // still inside the first tap's interval creates another note.
                if (now - _lastSingleTapTime < WindowsSystemParameters.DoubleClickTime && this.IsWithinThreshold(_lastSingleTapPosition, position, WindowsSystemParameters.DoubleClickThresholdinPx))
                {
                    RemovePasteMenu();

                    // The batch stays open while the note is edited: the editor's Finish (or the next tap) ends it.
                    HistoryManager.Instance.BeginBatch(UserContext.CurrentUser);
                    
                    // The note is placed at the tap position in uxContentSpace coordinates.
                    var textItem = InkAndTextViewModel.CreateTextItemAndEdit(e.GetPosition((uxContentSpace)));
                    ViewModel.AddItem(textItem);

                    // The tap is consumed the same way as below when a paste menu or background
                    // item took it.
                    e.SendCollectedEvents = false;
                    return;
                }

                _lastSingleTapPosition = position;
                _lastSingleTapTime = now;
            }

            try
            {
                if (!PageManager.IsPerformingAnimations &&
                    !PageManager.OverviewModeEnabled)
                {
                    // Existing paste menus close before a new one may open, so at most one fresh
                    // menu is shown per tap.
                    RemovePasteMenu();

                    // clipboard
                    var handled = PasteFromClipboard(e.Device.GetTouchPoint(this).Position.AccuratePointToScreen(this), e.Device);
                    if (!handled)
                    {
                        // background items
                        handled = uxBackgroundLayer.TrySelectBackgroundItem(e);
                    }

                    SetViewerInactive(e.Device);

                    // Ends any batch the current user left open, such as the one begun for a new
                    // text note or ink item.
                    HistoryManager.Instance.EndBatch(UserContext.CurrentUser);

                    if (handled)
                    {
                        e.SendCollectedEvents = false;
                    }
                }
            }
            catch (InvalidOperationException ex) // The frame is currently in use and no navigation can be made. This invalidates the call. -> Catch exception
            {
                Trace.TraceWarning("Error while trying to paste clipboard data: " + ex);
            }
        }

        /// <summary>
        /// Maps a stroke from the reference element's coordinates into the wall's coordinates.
        /// </summary>
        private Ink.Stroke TransformStroke(UIElement reference, Ink.Stroke original)
        {
            return InkUtilities.DeepStrokeTransform(original, reference, this);
        }

        /// <summary>
        /// Every child of uxItemCanvas must be a ViewerContainer, since the foreach casts each one.
        /// A boundary crossing is recorded each time the stroke goes from outside to inside or
        /// back, and an item counts once there are two: outside, inside, inside, outside records
        /// the first inside point and the last point and counts; a stroke that enters and ends
        /// inside records one and does not.
        /// </summary>
        private List<ContentItem> CrossedItems(Ink.Stroke stroke)
        {
            var result = new List<ContentItem>();
            foreach (ViewerContainer cont in uxItemCanvas.Children)
            {
                var hitpoints = new List<Point>();
                bool inside = false;
                foreach (StylusPoint p in stroke.StylusPoints)
                {
                    var point = (Point)p;
                    if (!inside && cont != null && cont.PointInside(point))
                    {
                        hitpoints.Add(point);
                        inside = !inside;
                    }
                    else if (inside && !cont.PointInside(point))
                    {
                        hitpoints.Add(point);
                        inside = !inside;
                    }
                }

                if (hitpoints.Count >= 2)
                {
                    result.Add(cont.Item);
                }
            }

            return result;
        }

        /// <summary>
        /// Add creates a viewer or group for each new item. Remove takes away the item's container
        /// unless it is an ordinary viewer inside an existing group, and for a stack also drops the
        /// group and any child containers whose items are gone from the model. Other actions such
        /// as Replace, Move or Reset are not handled here.
        /// </summary>
        protected override void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ContentItem item in e.NewItems)
                {
                    AddItemViewer(item);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ContentItem item in e.OldItems)
                {
                    var viewer = GetViewer(item, uxItemCanvas?.Children);

                    // Do not remove ordinary viewers in a group (i.e. when dropping items in an open group).
                    // Ordinary viewers not in a group or stack-viewers will get removed right away.
                    if (viewer != null && !GroupManager.IsOrdinaryInExistingGroup(viewer))
                    {
                        RemoveContainer(viewer.MetaContainer);
                    }

                    if (item is ItemStack stack)
                    {
                        if (stack.Stack != null)
                        {
                            // Unsubscribing first stops later changes to the removed stack's list
                            // from reaching OnGroupChanged.
                            stack.Stack.CollectionChanged -= OnGroupChanged;

                            _groupManager.RemoveGroup(item as ItemStack);

                            // make sure that all viewers belonging to the removed group are no longer on the wall
                            foreach (ContentItem childItem in stack.Stack)
                            {
                                var childViewer = GetViewer(childItem, uxItemCanvas?.Children);
                                if (childViewer != null && uxItemCanvas.Children.Contains(childViewer.MetaContainer))
                                {
                                    // Item might be still in another group (i.e. when dropping items to another group to move them),
                                    // so check this before removing the container.
                                    if (ViewModel?.DataModel?.Items?.Contains(childItem) == false)
                                    {
                                        RemoveContainer(childViewer.MetaContainer);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each added connection, both ends are resolved: a stack end to its Group, any other
        /// end to its ViewerContainer. If either end cannot be resolved, the exception is caught
        /// and logged and that connection gets neither a twine nor a property subscription. Removal
        /// unsubscribes and cuts the twine.
        /// </summary>
        protected override void OnConnectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (ItemConnection connection in e.NewItems)
                {
                    var originContentItem =
                        ViewModel.GetContentItemByGUID(connection.OriginGUID, includeStackedItems: true);
                    var targetContentItem =
                        ViewModel.GetContentItemByGUID(connection.TargetGUID, includeStackedItems: true);
                    try
                    {
                        // The pattern binds only a non-null ItemStack; when GetGroup returns null
                        // the viewer container is tried next.
                        IConnectable originConnectable = (originContentItem as ItemStack) is { } originStack
                                                             ? GroupManager.GetGroup(originStack)
                                                             : null;
                        originConnectable = originConnectable ??
                                         (ViewerContainer)GetViewer(originContentItem)?.MetaContainer ??
                                         throw new InvalidOperationException(
                                             $"No viewer or container for origin item for connection {connection}");

                        IConnectable targetConnectable = (targetContentItem as ItemStack) is { } targetStack
                                                             ? GroupManager.GetGroup(targetStack)
                                                             : null;
                        targetConnectable = targetConnectable ??
                                          (ViewerContainer)GetViewer(targetContentItem)?.MetaContainer ??
                                          throw new InvalidOperationException(
                                              $"No viewer or container for origin item for connection {connection}");

                        // Forces layout so containers added just before are arranged when the
                        // twine is attached to them.
                        UpdateLayout();
                        // Subscribing lets a later change of Active add or cut this connection's
                        // twine.
                        connection.PropertyChanged += OnItemConnectionPropertyChanged;

                        uxTightTwineCanvas.AddPermanentTwine(
                            connection, originContentItem, originConnectable, targetContentItem, targetConnectable);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("WallView.OnConnectionCollectionChanged(Add): " + ex);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ItemConnection connection in e.OldItems)
                {
                    connection.PropertyChanged -= OnItemConnectionPropertyChanged;
                    uxTightTwineCanvas.CutPermanentTwine(connection);
                }
            }
        }

        /// <summary>
        /// Reacts only to Active changes. Turning it on resolves both ends as in
        /// OnConnectionCollectionChanged, adds the twine and refreshes the twines of both ends
        /// after layout; turning it off cuts the twine. Unlike the Add path, an unresolvable end
        /// throws out of this handler to the code that set Active.
        /// </summary>
        private void OnItemConnectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Active" && sender is ItemConnection)
            {
                var connection = sender as ItemConnection;
                if (connection.Active)
                {
                    // this is about activating a preloaded connection
                    var originContentItem = ViewModel.GetContentItemByGUID(
                        connection.OriginGUID, includeStackedItems: true);
                    var targetContentItem = ViewModel.GetContentItemByGUID(
                        connection.TargetGUID, includeStackedItems: true);
                    IConnectable originConnectable = (originContentItem as ItemStack) is { } originStack
                                                         ? GroupManager.GetGroup(originStack)
                                                         : null;
                    originConnectable = originConnectable ??
                                     (ViewerContainer)GetViewer(originContentItem)?.MetaContainer ??
                                     throw new InvalidOperationException(
                                         $"No viewer or container for origin item for connection {connection}");

                    IConnectable targetConnectable = (targetContentItem as ItemStack) is { } targetStack
                                                         ? GroupManager.GetGroup(targetStack)
                                                         : null;
                    targetConnectable = targetConnectable ??
                                      (ViewerContainer)GetViewer(targetContentItem)?.MetaContainer ??
                                      throw new InvalidOperationException(
                                          $"No viewer or container for origin item for connection {connection}");

                    if (originConnectable != null && targetConnectable != null)
                    {
                        uxTightTwineCanvas.AddPermanentTwine(
                            connection, originContentItem, originConnectable, targetContentItem, targetConnectable);
                        // The item canvas is laid out before the twine updates so they read
                        // current container positions.
                        uxItemCanvas.UpdateLayout();
                        uxTightTwineCanvas.Update(originConnectable);
                        uxTightTwineCanvas.Update(targetConnectable);
                    }
                }
                else
                {
                    uxTightTwineCanvas.CutPermanentTwine(connection);
                }
            }
        }

        /// <summary>
        /// Looks on the item canvas first and then in the background layer, where the viewer sits
        /// inside a BackgroundItemContainer in the generated container; returns null when the item
        /// is in neither.
        /// </summary>
        public MetaViewer GetViewer(ContentItem item)
        {
            var result = GetViewer(item, uxItemCanvas.Children);
            if (result == null) // item may be part of background
            {
                var backgroundContainer = uxBackgroundLayer.ContainerFromItem(item);
                if (backgroundContainer == null)
                {
                    return null;
                }

                var container = backgroundContainer.FindVisualChild<BackgroundItemContainer>();
                if (container == null)
                {
                    return null;
                }

                result = container.MetaViewer;
            }

            return result;
        }

        /// <summary>
        /// Stacks resolve to their Group; any other item resolves to its ViewerContainer, or null
        /// when it has none or its container is another type.
        /// </summary>
        public ISelectable GetSelectable(ContentItem item)
        {
            if (item is ItemStack stack)
            {
                return GroupManager.GetGroup(stack);
            }

            return GetViewer(item)?.MetaContainer as ViewerContainer;
        }

        /// <summary>
        /// The item is first re-resolved by GUID without looking inside stacks, so the caller may
        /// pass any instance with the right GUID; a stack then maps to its Group and other items to
        /// their container.
        /// </summary>
        public IConnectable GetIConnectable(ContentItem item)
        {
            if (item == null)
            {
                return null;
            }

            var contentItem = ViewModel.GetContentItemByGUID(item.GUID, includeStackedItems: false);
            if (contentItem is ItemStack stack)
            {
                return MainView.Instance.uxWallView.GroupManager.GetGroup(stack);
            }

            var viewer = GetViewer(contentItem);
            if (viewer != null)
            {
                var container = viewer.MetaContainer as IConnectable;
                return container;
            }

            return null;
        }

        // returns the item first in this list from the sequence of groups, viewercontainers and the walls background-canvas
        public IConnectable GetTopViewerContainerFromPosition(Point p)
        {
            // The point is in uxItemCanvas coordinates. Hitting the canvas itself means empty
            // space and falls through to the group canvas; hitting an element without a
            // ViewerContainer ancestor returns null without checking groups.
            var inputHitTest = uxItemCanvas.InputHitTest(p);
            if (inputHitTest != null)
            {
                if ((inputHitTest as Canvas) != uxItemCanvas)
                {
                    return ((DependencyObject)inputHitTest).GetFirstParentOfType(typeof(ViewerContainer)) as IConnectable;
                }
            }

            inputHitTest = uxGroupCanvas.InputHitTest(p);
            if (inputHitTest != null)
            {
                return ((DependencyObject)inputHitTest).GetFirstParentOfType(typeof(Group)) as IConnectable;
            }

            return null;
        }

        /// <summary>
        /// Converts a point from the wall's coordinates into item-canvas coordinates.
        /// </summary>
        public Point PointToContentContainerSpace(Point wallViewPoint)
        {
            return TranslatePoint(wallViewPoint, uxItemCanvas);
        }


        /// <summary>
        /// Scale of the wall-to-item-canvas mapping; when the content is drawn at twice its size,
        /// wall distances shrink by half in canvas units, giving 0.5.
        /// </summary>
        public double GetCurrentSpaceScale()
        {
            return MatrixHelper.GetScaleFactor(((Transform)TransformToVisual(uxItemCanvas)).Value);
        }

        public MetaContainer GetContainer(ContentItem item)
        {
            return GetContainer(item, uxItemCanvas.Children);
        }

        /// <summary>
        /// Gives the container the next ZCounter value, then raises landmarks, containers being
        /// manipulated and containers in edit mode above it, in that order, so the last stays
        /// topmost. With ZCounter at 10, a plain note A, a landmark L and an edited note E: A gets
        /// 10, L 11, E 12. A container that is itself in edit mode raises nothing and stays on top
        /// as the newest value.
        /// </summary>
        public void SetZIndex(ViewerContainer container)
        {
            try
            {
                // The sum is computed only to find out whether the next round of assignments could
                // overflow int; checked makes that case throw.
                int goal = checked(ZCounter + uxItemCanvas.Children.Count);
            }
            catch (OverflowException)
            {
                Trace.TraceInformation("Resetting ZIndex to 0 because otherwise an overflow could occur.");
                // Renumbers all containers from 0 in their current z order, so their relative
                // stacking is kept while the counter starts over.
                ZCounter = 0;
                uxItemCanvas.Children.OfType<ViewerContainer>()
                    .ToList()
                    .OrderBy(Panel.GetZIndex)
                    .ForEach(cont => cont.SetValue(Panel.ZIndexProperty, ZCounter++));
            }

            var landmarkRaised = false;
            container.SetValue(Panel.ZIndexProperty, ZCounter++);

            // Landmarks are lifted only when the container is not a landmark, is not being
            // manipulated and is not in edit mode; a container without an Item skips this step.
            if (container.Item?.SemanticType != SemanticTypes.Landmark && !container.IsBeingManipulated)
            {
                if (container.Item?.EditMode == false)
                {
                    uxItemCanvas.Children.OfType<ViewerContainer>()
                        .Where(child => child.Item?.SemanticType == SemanticTypes.Landmark)
                        .ForEach(cont => cont.SetValue(Panel.ZIndexProperty, ZCounter++));
                    landmarkRaised = true;
                }
            }

            // The && binds tighter than ||, so manipulated containers are raised either when this
            // container is idle and not editing or when landmarks were already raised.
            if (!container.IsBeingManipulated && container.Item?.EditMode == false || landmarkRaised)
            {
                uxItemCanvas.Children.OfType<ViewerContainer>()
                    .Where(child => child.IsBeingManipulated)
                    .ForEach(cont => cont.SetValue(Panel.ZIndexProperty, ZCounter++));
                landmarkRaised = true;
            }

            // Edit-mode containers are raised last so an open editor stays above landmarks and
            // dragged items.
            if (container.Item?.EditMode == false || landmarkRaised)
            {
                uxItemCanvas.Children.OfType<ViewerContainer>()
                    .Where(child => child.Item.EditMode)
                    .ForEach(cont => cont.SetValue(Panel.ZIndexProperty, ZCounter++));
            }
        }

        private void OnUndo(CommandParameterObject obj)
        {
            SelectionManager.CancelActiveSelection(UserContext.CurrentDevice);
        }

        /// <summary>
        /// Rebuilds the wall from the data model: everything is cleared, a viewer or group is added
        /// per item, and layout runs so containers are arranged before twines attach. Then each
        /// active connection whose two ends are found gets a twine; here an end without a viewer
        /// throws, as no exception is caught.
        /// </summary>
        private void OnViewModelUpdated(object sender, EventArgs e)
        {
            Reset();

            foreach (var item in ViewModel.DataModel.Items)
            {
                AddItemViewer(item);
            }

            UpdateLayout();

            foreach (ItemConnection connection in ViewModel.DataModel.Connections)
            {
                if (connection.Active)
                {
                    var originContentItem = ViewModel.GetContentItemByGUID(connection.OriginGUID, includeStackedItems: true);
                    var targetContentItem = ViewModel.GetContentItemByGUID(connection.TargetGUID, includeStackedItems: true);
                    if (originContentItem != null && targetContentItem != null)
                    {
                        IConnectable originConnectable = (originContentItem as ItemStack) is { } originStack
                                                             ? GroupManager.GetGroup(originStack)
                                                             : null;
                        originConnectable = originConnectable ??
                                         (ViewerContainer)GetViewer(originContentItem)?.MetaContainer ??
                                         throw new InvalidOperationException(
                                             $"No viewer or container for origin item for connection {connection}");

                        IConnectable targetConnectable = (targetContentItem as ItemStack) is { } targetStack
                                                             ? GroupManager.GetGroup(targetStack)
                                                             : null;
                        targetConnectable = targetConnectable ??
                                          (ViewerContainer)GetViewer(targetContentItem)?.MetaContainer ??
                                          throw new InvalidOperationException(
                                              $"No viewer or container for origin item for connection {connection}");
                        connection.PropertyChanged += OnItemConnectionPropertyChanged;
                        uxTightTwineCanvas.AddPermanentTwine(
                            connection, originContentItem, originConnectable, targetContentItem, targetConnectable);

                        uxTightTwineCanvas.Update(originConnectable);
                        uxTightTwineCanvas.Update(targetConnectable);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribing from every stack happens before the group manager is cleaned up, while its
        /// group list still holds them. Viewers are disposed before the canvas is cleared; each
        /// child must be a ViewerContainer because of the foreach cast.
        /// </summary>
        private void Reset()
        {
            uxTightTwineCanvas.CleanUp();
            PinManager.CleanUp();

            foreach (Group group in _groupManager.Groups)
            {
                group.ItemStack.Stack.CollectionChanged -= OnGroupChanged;
            }

            _groupManager.CleanUp();
            _selectionManager.CleanUp();

            uxColorSelectorCanvas.Children.Clear();
            foreach (ViewerContainer cont in uxItemCanvas.Children)
            {
                cont.MetaViewer.Dispose();
            }

            uxItemCanvas.Children.Clear();

            uxSpecialCanvas.Children.Clear();
        }

        /// <summary>
        /// Builds the viewer, wires it, wraps it in a container that reports landmark drops to
        /// TrySetLandmarkParent and shares the content transform, attaches URL drag-and-drop, and
        /// assigns a z index before the container is added to the canvas.
        /// </summary>
        private ViewerContainer CreateViewerContainer(ContentItem item, bool animate = false, bool forceCreation = false)
        {
            var viewer = CreateItemViewer(item, animate, forceCreation);
            WireViewer(viewer);

            var container = new ViewerContainer(viewer, TrySetLandmarkParent, this)
            {
                ScaleAnimated = true,
                ContentSpaceTransform = uxContentTransform
            };

            new LinkItemToUrlDragAndDropBehavior(container);

            SetZIndex(container);
            return container;
        }

        /// <summary>
        /// A viewer created already in edit mode becomes the current device's active viewer; KillMe
        /// is hooked so a deleted viewer removes its item from the view model.
        /// </summary>
        private void WireViewer(MetaViewer viewer)
        {
            if (viewer.EditMode)
            {
                SetViewerActive(UserContext.CurrentDevice, viewer);
            }

            viewer.KillMe += OnViewerKillMe;
        }

        private void UnwireViewer(MetaViewer viewer)
        {
            viewer.KillMe -= OnViewerKillMe;
        }

        /// <summary>
        /// Stacks become groups. Other items get a container only when no viewer exists yet, in the
        /// item canvas or the background layer, so a repeated add creates no duplicate; during undo
        /// or redo creation is forced.
        /// </summary>
        private void AddItemViewer(ContentItem item)
        {
            if (item is ItemStack stack)
            {
                AddGroup(stack);
            }
            else
            {
                if (GetViewer(item) == null)
                {
                    var container = CreateViewerContainer(item, animate: false,
                                                          forceCreation: HistoryManager.Instance.History
                                                                                        .IsUndoRedoActive);
                    AddContainerToItemCanvas(container);
                }
            }
        }

        /// <summary>
        /// Reuses or creates a viewer for each child, registers the group, then subscribes to the
        /// stack's list. The group must be registered with the group manager before GetGroup below
        /// can return it for pins and twines.
        /// </summary>
        private void AddGroup(ItemStack stack)
        {
            var viewers = new List<MetaViewer>();
            foreach (ContentItem item in stack.Stack)
            {
                var viewer = GetViewer(item);
                if (viewer == null)
                {
                    var container = CreateViewerContainer(item, forceCreation: true);
                    AddContainerToItemCanvas(container);
                    viewers.Add(container.MetaViewer);
                }
                else
                {
                    viewers.Add(viewer);
                }
            }

            _groupManager.AddGroup(stack, viewers);

            stack.Stack.CollectionChanged += OnGroupChanged;

            ViewModel.SetAllConnectionsInGroupActive(stack);

            var group = _groupManager.GetGroup(stack);

            PinManager.RegisterConnectables(group);
            uxTightTwineCanvas.UpdateNewConnectables(group);
        }

        /// <summary>
        /// A ViewerContainer becomes a pin and twine endpoint only once it is on the canvas;
        /// RemoveContainer undoes the pin registration.
        /// </summary>
        private void AddContainerToItemCanvas(MetaContainer container)
        {
            uxItemCanvas.Children.Add(container);
            if (container is ViewerContainer viewerContainer)
            {
                PinManager.RegisterConnectables(viewerContainer);
                uxTightTwineCanvas.UpdateNewConnectables(viewerContainer);
            }
        }

        private void RemoveContainer(MetaContainer metaContainer)
        {
            uxItemCanvas.Children.Remove(metaContainer);
            if (metaContainer is ViewerContainer viewerContainer)
            {
                PinManager.UnregisterConnectables(viewerContainer);
            }
        }

        /// <summary>
        /// The sender is a stack's child list. Added children get containers and join the group of
        /// the stack found through the list's first child. For removals the stack is found through
        /// a remaining child, so when the last child leaves the group manager is not told;
        /// containers of removed children are dropped unless they are still being manipulated, such
        /// as a note being dragged out.
        /// </summary>
        private void OnGroupChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                var viewers = new List<MetaViewer>();
                foreach (ContentItem item in e.NewItems)
                {
                    var container = CreateViewerContainer(item);
                    viewers.Add(container.MetaViewer);
                    AddContainerToItemCanvas(container);
                }

                if (sender is ICollection)
                {
                    ArrayList items = new ArrayList((sender as ICollection));
                    if (items[0] is ContentItem existingContentItem)
                    {
                        ItemStack group = ViewModel.GetItemStackByChild(existingContentItem);
                        _groupManager.AddToGroup(group, viewers);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                var viewers = new List<MetaViewer>();
                foreach (ContentItem item in e.OldItems)
                {
                    var viewer = GetViewer(item);
                    viewers.Add(viewer);
                }

                if (sender is ICollection)
                {
                    ArrayList items = new ArrayList((sender as ICollection));
                    if (items.Count > 0 && items[0] is ContentItem existingContentItem)
                    {
                        ItemStack group = ViewModel.GetItemStackByChild(existingContentItem);
                        _groupManager.RemoveFromGroup(group, viewers);
                    }
                }

                foreach (var viewer in viewers)
                {
                    if ((viewer.MetaContainer as ViewerContainer)?.IsManipulationActive == false)
                    {
                        RemoveContainer(viewer.MetaContainer);
                    }
                }
            }
        }

        /// <summary>
        /// Droppable clipboard data sets the flag; otherwise open paste menus are closed and the
        /// flag is left as it is.
        /// </summary>
        private void OnClipboardCheckerTick(object sender, EventArgs e)
        {
            if (DroppedItem.CanDropViaClipboard())
            {
                _clipboardDataAvailable = true;
            }
            else
            {
                RemovePasteMenu();
            }
        }

        private bool CanPaste(object arg)
        {
            return !IsReadOnly;
        }

        /// <summary>
        /// The drop lands at the device's current touch point on the item canvas, not where the
        /// menu was opened. Failures are shown to the user because this async void method has no
        /// caller to catch them. The finally block clears the flag and the clipboard whether the
        /// paste succeeded, failed or found no handler.
        /// </summary>
        private async void StartPaste(CommandParameterObject obj)
        {
            if (!(obj.Device is WPFTouchPointDevice device))
            {
                Trace.TraceError("StartPaste was called without a device in the parameters");
                return;
            }

            try
            {
                using (this.ShowProcessingFeedbackDelayed(TimeSpan.Zero, FeedbackMessages.Drop, FeedbackMessages.DropBridging))
                {
                    RemovePasteMenu();

                    // paste only on confirmation on wallview directly
                    var dropPosition = device.GetTouchPoint(uxItemCanvas).Position;
                    // The screen-to-item-canvas transform lets DroppedItem place content in canvas
                    // coordinates.
                    var transform = uxItemCanvas.GetTransformFromScreen();
                    var droppedItem = new DroppedItem(ViewModel as ViewModel, transform);

                    var dataObject = Clipboard.GetDataObject();
                    // Only data some paste handler accepts is dropped; the handler's type is
                    // reported to telemetry.
                    if (PasteFactory.Instance.CanPaste(dataObject, out var handler))
                    {
                        await droppedItem.Dropped(dataObject, dropPosition);
                        TelemetryHelper.Instance.TrackImportEvent(handler.GetType(), TelemetryHelper.ImportEventSources.Clipboard);
                    }
                }
            }
            catch (Exception e)
            {
                await this.ShowExceptionAsync(
                    CommonTx.Paste_Error_Message_Cannot_paste_selected_file,
                    CommonTx.Paste_Error_Title_Paste_failed, e);
            }
            finally
            {
                _clipboardDataAvailable = false;
                TryClipboardClear();
            }
        }

        /// <summary>
        /// Clipboard.Clear throws a COMException when the clipboard cannot be opened, for example
        /// while another process holds it; that case is only logged.
        /// </summary>
        private void TryClipboardClear()
        {
            try
            {
                Clipboard.Clear();
            }
            catch (COMException e)
            {
                Trace.TraceError($"Clearing clipboard failed with {e}");
            }
        }

        private void RemovePasteMenu()
        {
            // Menus are collected first and removed afterwards, because removing from Children
            // while enumerating it would throw.
            List<UIElement> pastableTypeViewsInUi = new List<UIElement>();
            foreach (UIElement element in uxMenuCanvas.Children)
            {
                if (element is PasteMenu && element.Visibility == Visibility.Visible)
                {
                    pastableTypeViewsInUi.Add(element);
                }
            }

            foreach (UIElement viewerToRemove in pastableTypeViewsInUi)
            {
                uxMenuCanvas.Children.Remove(viewerToRemove);
            }
        }

        private bool CanClearClipboard(object arg)
        {
            return true;
        }

        private void StartClearClipboard(CommandParameterObject obj)
        {
            RemovePasteMenu();
            TryClipboardClear(); 
            _clipboardDataAvailable = false;
        }

        #region Events

        private void OnPreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (((DependencyObject)e.OriginalSource).GetFirstParentOfType(typeof(PasteMenu)) == null)
            {
                RemovePasteMenu();
            }
        }

        /// <summary>
        /// Ignores touches from other device types or before the canvases exist. An uncaptured
        /// touch on a group raises that group with the next ZCounter value.
        /// </summary>
        private void OnTouchDownOnEmptyArea(object sender, TouchEventArgs e)
        {
            if (e == null || 
                e.TouchDevice == null || 
                !(e.TouchDevice is WPFTouchPointDevice) || 
                uxGroupCanvas == null || 
                uxSpecialCanvas == null || 
                uxItemCanvas == null)
            {
                return; //Wallview already used or other objects are null -> skip touch event
            }

            if (e.TouchDevice.Captured == null)
            {

                //Groups
                var inputHitTest = uxGroupCanvas.InputHitTest(e.TouchDevice.GetTouchPoint(uxGroupCanvas).Position);
                if (inputHitTest != null && inputHitTest is DependencyObject)
                {
                    var group = (Group)(inputHitTest as DependencyObject).GetFirstParentOfType(typeof(Group));
                    if (group != null)
                    {
                        group.SetValue(Panel.ZIndexProperty, ZCounter++);
                        return;
                    }
                }
            }
        }

        private void OnTouchDragOnEmptyArea(object sender, TouchEventArgs e)
        {
        }

        private void OnTouchUpOnEmptyArea(object sender, TouchEventArgs e)
        {
        }

        /// <summary>
        /// Only single-container transformations are handled; the dragged viewer becomes active for
        /// the current device and is brought to the top.
        /// </summary>
        private void OnMetaContainerTransformationStarting(object sender, RoutedEventArgs e)
        {
            if (!(e is TransformationRoutedEventArgs args))
            {
                return;
            }

            var containers = args.TransformedContainers;

            if (containers.Count != 1)
            {
                return;
            }

            var viewer = containers.First().MetaViewer;

            if (viewer != null)
            {
                SetViewerActive(UserContext.CurrentDevice, viewer);
                BringViewerToTop(viewer);
            }
        }

        /// <summary>
        /// The container gets a new z index on the item canvas, and a grouped viewer also lifts its
        /// group on the group canvas.
        /// </summary>
        public void BringViewerToTop(MetaViewer viewer)
        {
            if (viewer.MetaContainer is ViewerContainer container)
            {
                SetZIndex(container);
            }

            if (viewer.Grouped)
            {
                var group = GroupManager.GetGroup(viewer);
                BringGroupToTop(group);
            }
        }

        private void BringGroupToTop(Group group)
        {
            group.SetValue(Panel.ZIndexProperty, ZCounter++);
        }

        /// <summary>
        /// Tracks what a single, ungrouped dragged viewer hovers over for the current device:
        /// entering a target raises ViewerOver, switching targets raises ViewerOff on the old one
        /// and ViewerOver on the new one, and leaving all targets raises ViewerOff. The corner
        /// probe decides first; the interaction point is tried only when it finds nothing.
        /// </summary>
        private void OnMetaContainerTransformationChanged(object sender, RoutedEventArgs e)
        {
            if (!(e is TransformationRoutedEventArgs args))
            {
                return;
            }

            var containers = args.TransformedContainers;

            if (containers.Count != 1)
            {
                return;
            }

            var viewer = containers.First().MetaViewer;
            if (viewer != null && !viewer.Grouped)
            {
                var dropTarget = SelectiveHitDroppingTarget(viewer);

                if (dropTarget == null)
                {
                    if (args.InteractionPoint.HasValue)
                    {
                        // InteractionPoint is in the original source's coordinates; it is moved
                        // into the viewer's coordinates, which HitDroppingTarget expects.
                        dropTarget = HitDroppingTarget(viewer, ((FrameworkElement)args.OriginalSource).TranslatePoint(args.InteractionPoint.Value, viewer));
                    }
                }

                if (dropTarget != null)
                {
                    if (!_currentlyOver.ContainsKey(UserContext.CurrentDevice))
                    {
                        _currentlyOver.Add(UserContext.CurrentDevice, dropTarget);
                        dropTarget.RaiseViewerOverEvent(UserContext.CurrentDevice, viewer);
                    }
                    else if (_currentlyOver.ContainsKey(UserContext.CurrentDevice) &&
                             !_currentlyOver[UserContext.CurrentDevice].Equals(dropTarget))
                    {
                        _currentlyOver[UserContext.CurrentDevice].RaiseViewerOffEvent(UserContext.CurrentDevice, viewer);
                        _currentlyOver.Remove(UserContext.CurrentDevice);
                        _currentlyOver.Add(UserContext.CurrentDevice, dropTarget);
                        dropTarget.RaiseViewerOverEvent(UserContext.CurrentDevice, viewer);
                    }
                }
                else if (dropTarget == null && _currentlyOver.ContainsKey(UserContext.CurrentDevice))
                {
                    _currentlyOver[UserContext.CurrentDevice].RaiseViewerOffEvent(UserContext.CurrentDevice, viewer);
                    _currentlyOver.Remove(UserContext.CurrentDevice);
                }
            }
        }

        /// <summary>
        /// A viewer flagged for deletion is killed; otherwise a page is ensured at its new
        /// position. A drop counts only when the final target matches the hovered one: then
        /// ViewerDropped is raised and the selection is cancelled. A different target or no target
        /// raises ViewerOff on the hovered one instead.
        /// </summary>
        private void OnMetaContainerTransformationCompleted(object sender, RoutedEventArgs e)
        {
            if (!(e is TransformationRoutedEventArgs args))
            {
                return;
            }

            var containers = args.TransformedContainers;

            if (containers.Count != 1)
            {
                return;
            }

            var viewer = containers.First().MetaViewer;
            if (viewer.AboutToDelete)
            {
                viewer.Kill(true);
            }
            else
            {
                ViewModel.PageManagerVM.GetOrCreatePageAt(viewer.Item.Position);
            }

            if (viewer != null && !viewer.Grouped)
            {
                var dropTarget = SelectiveHitDroppingTarget(viewer);

                if (dropTarget == null)
                {
                    if (args.InteractionPoint.HasValue)
                    {
                        dropTarget = HitDroppingTarget(viewer, ((FrameworkElement)args.OriginalSource).TranslatePoint(args.InteractionPoint.Value, viewer));
                    }
                }

                if (dropTarget != null)
                {
                    if (_currentlyOver.ContainsKey(UserContext.CurrentDevice) &&
                        _currentlyOver[UserContext.CurrentDevice].Equals(dropTarget))
                    {
                        dropTarget.RaiseViewerDroppedEvent(UserContext.CurrentDevice, viewer);
                        _currentlyOver.Remove(UserContext.CurrentDevice);
                        SelectionManager.CancelActiveSelection(UserContext.CurrentDevice);
                    }
                    else if (_currentlyOver.ContainsKey(UserContext.CurrentDevice) &&
                             !_currentlyOver[UserContext.CurrentDevice].Equals(dropTarget))
                    {
                        _currentlyOver[UserContext.CurrentDevice].RaiseViewerOffEvent(UserContext.CurrentDevice, viewer);
                        _currentlyOver.Remove(UserContext.CurrentDevice);
                    }
                }
                else if (dropTarget == null && _currentlyOver.ContainsKey(UserContext.CurrentDevice))
                {
                    _currentlyOver[UserContext.CurrentDevice].RaiseViewerOffEvent(UserContext.CurrentDevice, viewer);
                    _currentlyOver.Remove(UserContext.CurrentDevice);
                }
            }
        }

        /// <summary>
        /// Probes just inside the corners: 10 units in, or 20 percent of the half-diagonal for
        /// items too small for that.
        /// </summary>
        private IDroppingTarget SelectiveHitDroppingTarget(MetaViewer viewer)
        {
            const double maxRadius = 10;
            const double maxPercent = 0.2;
            return HitDroppingTarget(viewer, maxRadius, maxPercent);
        }

        /// <summary>
        /// Probes four points inset by radius from the corners, in viewer coordinates, and returns
        /// the first target in the order top-left, bottom-left, bottom-right, top-right. For a 300
        /// × 400 item at scale 2 the half-diagonal is 250, so radius is 10 / 2 = 5. For an 8 × 6
        /// item at scale 1 the half-diagonal is 5, less than 10, so radius becomes 10 × 0.2 / 2 =
        /// 1.
        /// </summary>
        private IDroppingTarget HitDroppingTarget(MetaViewer viewer, double max, double percentage)
        {
            double radius = max / viewer.Item.ScaleFactor;
            var viewerDiagonal = Math.Sqrt(viewer.Item.Width * viewer.Item.Width + viewer.Item.Height * viewer.Item.Height);
            if (max > viewerDiagonal / 2)
            {
                radius = viewerDiagonal * percentage / (2 * viewer.Item.ScaleFactor);
            }

            var points = new List<IDroppingTarget>();

            points.Add(HitDroppingTarget(viewer, new Point(radius, radius)));
            points.Add(HitDroppingTarget(viewer, new Point(radius, viewer.Item.Height - radius)));
            points.Add(HitDroppingTarget(viewer, new Point(viewer.Item.Width - radius, viewer.Item.Height - radius)));
            points.Add(HitDroppingTarget(viewer, new Point(viewer.Item.Width - radius, radius)));

            foreach (IDroppingTarget target in points)
            {
                if (target != null)
                {
                    return target;
                }
            }

            return null;
        }

        /// <summary>
        /// The point is converted from viewer into content-space coordinates. A group under it wins
        /// over any item; a landmark item never counts as a drop target.
        /// </summary>
        private IDroppingTarget HitDroppingTarget(MetaViewer viewer, Point p)
        {
            IDroppingTarget result = null;

            p = viewer.TranslatePoint(p, uxContentSpace);
            var groupHitTest = uxGroupCanvas.InputHitTest(p);

            if (groupHitTest != null && groupHitTest is DependencyObject)
            {
                var group = (Group)(groupHitTest as DependencyObject).GetFirstParentOfType(typeof(Group));
                if (group != null)
                {
                    result = group;
                }
            }

            if (result == null)
            {
                var metaViewerHitTest = ItemCanvasHitTest(viewer, p);

                if (metaViewerHitTest != null)
                {
                    result = SemanticTypes.IsLandmarkItem(metaViewerHitTest.MetaViewer.Item) ? null : metaViewerHitTest;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ViewerContainer of the topmost visible, hit-testable visual under the point,
        /// skipping the given viewer's own container; the point is used in uxItemCanvas
        /// coordinates.
        /// </summary>
        private ViewerContainer ItemCanvasHitTest(MetaViewer viewer, Point point)
        {
            Visual hit = null;
            VisualTreeHelper.HitTest(
                uxItemCanvas,
                o =>
                {
                    if (o is UIElement uiElement && (!uiElement.IsVisible || !uiElement.IsHitTestVisible || uiElement == viewer.MetaContainer))
                    {
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                    }

                    return HitTestFilterBehavior.Continue;
                },
                result =>
                {
                    hit = result.VisualHit as Visual;
                    return HitTestResultBehavior.Stop;
                },
                new PointHitTestParameters(point));

            return hit.GetFirstParent<ViewerContainer>();
        }

        /// <summary>
        /// Unhooks the viewer and clears its active status, then removes its item from the view
        /// model. A mind-map item has its parent link cleared first.
        /// </summary>
        private void OnViewerKillMe(object sender, EventArgs e)
        {
            var viewer = (MetaViewer)sender;
            UnwireViewer(viewer);
            SetViewerInactive(viewer);

            // Get good old ContentItem
            var item = GetContentItem(viewer);

            // Mind-Map parent must be removed manually
            if (item?.SemanticType == SemanticTypes.Mindmap)
            {
                item.Parent = null;
            }

            if (item != null)
            {
                ViewModel.RemoveItem(item, true);
            }
        }

        /// <summary>
        /// Allows copy or move only when some paste handler accepts the dragged data; marking the
        /// event handled keeps the effect from being overridden further up.
        /// </summary>
        private void OnDragEnterAndOver(object sender, DragEventArgs e)
        {
            if (PasteFactory.Instance.CanPaste(e.Data))
            {
                e.Effects = DragDropEffects.Copy | DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        /// <summary>
        /// The drop lands at the mouse position in item-canvas coordinates; failures are shown to
        /// the user since this is async void.
        /// </summary>
        private async void OnDrop(object sender, DragEventArgs e)
        {
            try
            {
                if (PasteFactory.Instance.CanPaste(e.Data, out var handler))
                {
                    using (MainWindow.GetWindow(this).UserNotifications.ShowProcessingFeedbackDelayed(FeedbackMessages.Drop, FeedbackMessages.DropBridging))
                    {
                        var transform = uxItemCanvas.GetTransformFromScreen();
                        var item = new DroppedItem(ViewModel as ViewModel, transform);
                        await item.Dropped(e.Data, e.GetPosition(uxItemCanvas));
                        TelemetryHelper.Instance.TrackImportEvent(handler.GetType(), TelemetryHelper.ImportEventSources.WindowsDragAndDrop);
                    }
                }
            }
            catch (Exception exception)
            {
                await this.ShowExceptionAsync(CommonTx.Paste_Error_Message_Cannot_paste_selected_file, CommonTx.Paste_Error_Title_Paste_failed, exception);
            }
        }

        /// <summary>
        /// After the content space pans or zooms, every context menu and color selector is shifted
        /// so its center stays over the same content point while keeping its size. Example: a
        /// center at wall (100,100) sat over content (50,50); if content (50,50) now maps to
        /// (130,100), a (30,0) translation is appended. The work runs through the dispatcher, after
        /// the current handler returns.
        /// </summary>
        private void OnContentTransformChanged(object sender, EventArgs e)
        {
            if (uxContextMenuCanvas != null)
            {
                Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        if (_prevContentSpaceToWallTransform is {})
                        {
                            var isContextMenuVisible = uxContextMenuCanvas.Children.Count > 0 ||
                                                       uxColorSelectorCanvas.Children.Count > 0;

                            if (isContextMenuVisible)
                            {
                                // Remove the translation which the context menu comes with upon spawning.
                                var contextMenus = new List<UIElement>();
                                contextMenus.AddRange(uxContextMenuCanvas.Children.Cast<UIElement>().ToList());
                                contextMenus.AddRange(uxColorSelectorCanvas.Children.Cast<UIElement>().ToList());

                                foreach (var oldPositionedMenut in contextMenus)
                                {
                                    var centerOfContextMenu = new Point(
                                        oldPositionedMenut.RenderSize.Width / 2,
                                        oldPositionedMenut.RenderSize.Height / 2);

                                    var centerOfContextMenuInWallViewSpace =
                                        oldPositionedMenut.TranslatePoint(centerOfContextMenu, uxWallView);
                                    // Mapping through the inverse of the previous transform
                                    // recovers the content point the menu center was over before
                                    // the change.
                                    var centerOfContextMenuInContentSpace =
                                        _prevContentSpaceToWallTransform.Inverse.Transform(
                                            centerOfContextMenuInWallViewSpace);

                                    var centerOfContextMenuInCurrentSpace =
                                        uxContentSpace.TranslatePoint(centerOfContextMenuInContentSpace, uxWallView);

                                    var oldTransformMatrix = oldPositionedMenut.RenderTransform.Value;
                                    oldTransformMatrix.Append(
                                        new Matrix(
                                            1,
                                            0,
                                            0,
                                            1,
                                            centerOfContextMenuInCurrentSpace.X - centerOfContextMenuInWallViewSpace.X,
                                            centerOfContextMenuInCurrentSpace.Y - centerOfContextMenuInWallViewSpace.Y));
                                    // Appending to the existing render matrix keeps the menu's
                                    // scale and spawn translation and adds only the shift. The
                                    // transform is then stored as a clone, a snapshot for the next
                                    // run.
                                    oldPositionedMenut.RenderTransform = new MatrixTransform(oldTransformMatrix);
                                }
                            }
                        }

                        // Remember the transform for performing the above removal upon the next update.
                        _prevContentSpaceToWallTransform = (Transform)uxContentSpace.TransformToAncestor(uxWallView).Clone();
                    }));
            }
        }

        /// <summary>
        /// Asks every ink viewer, on the wall or inside a stack, to re-render its texture; called
        /// when overview mode changes.
        /// </summary>
        private void ForceInkViewerTextureUpdate()
        {
            foreach (var item in ViewModel.DataModel.Items)
            {
                var toUpdateList = new List<InkViewer>();
                if (item is InkItem)
                {
                    if (GetViewer(item) is InkViewer viewer)
                    {
                        toUpdateList.Add(viewer);
                    }
                }
                else if (item is ItemStack itemStack)
                {
                    foreach (var child in itemStack.Stack)
                    {
                        if (child is InkItem)
                        {
                            if (GetViewer(child) is InkViewer viewer)
                            {
                                toUpdateList.Add(viewer);
                            }
                        }
                    }
                }

                foreach (var viewer in toUpdateList)
                {
                    viewer.UpdateRenderAsTexture();
                }
            }
        }

        /// <summary>
        /// Handles drops that arrive through a SurfaceDragDropEventArgs cursor, placing the data at
        /// the cursor's item-canvas position and tagging the import as coming from the import
        /// panel.
        /// </summary>
        private async void OnSurfaceDrop(object sender, SurfaceDragDropEventArgs e)
        {
            try
            {
                // Only add dropped item if the current version supports the file type

                var data = e.Cursor.Data as IDataObject;
                if (PasteFactory.Instance.CanPaste(data, out var handler))
                {
                    using (MainWindow.GetWindow(this).UserNotifications.ShowProcessingFeedbackDelayed(FeedbackMessages.Drop, FeedbackMessages.DropBridging))
                    {
                        var transform = uxItemCanvas.GetTransformFromScreen();
                        var position = e.Cursor.GetPosition(uxItemCanvas);
                        var item = new DroppedItem(ViewModel as ViewModel, transform);
                        await item.Dropped(data, position);
                        TelemetryHelper.Instance.TrackImportEvent(handler.GetType(), TelemetryHelper.ImportEventSources.ImportPanel);
                    }
                }
            }
            catch (Exception exception)
            {
                await this.ShowExceptionAsync(CommonTx.Paste_Error_Message_Cannot_paste_selected_file,CommonTx.Paste_Error_Title_Paste_failed, exception);
            }
        }

        /// <summary>
        /// A viewer's request is honoured only when it is selectable, not yet selected and the wall
        /// is not read-only; it then becomes the current device's only selection.
        /// </summary>
        private void OnRequestToBeSelected(object sender, RoutedEventArgs e)
        {
            if ((e.OriginalSource is MetaViewer metaViewer) && (metaViewer.Selectable) && (!metaViewer.Selected) && (!IsReadOnly))
            {
                SelectionManager.SelectSingleItem(UserContext.CurrentDevice, GetSelectable(metaViewer.Item));
            }
        }

        private void OnMetaViewerEditModeChanged(object sender, RoutedEventArgs e)
        {
            var metaViewer = e.OriginalSource as MetaViewer;
            // A null viewer yields false through the ?? fallback.
            if (metaViewer?.EditMode.Equals(true) ?? false)
            {
                SetViewerActive(UserContext.CurrentDevice, metaViewer);
            }
        }

        /// <summary>
        /// Position is in content-space coordinates. A group under it wins; otherwise the topmost
        /// container other than the dragged flag's own is returned, unless it holds a landmark
        /// item, which gives null.
        /// </summary>
        private ILandmarkable LandmarkHitTest(Point position, ContentItem flag)
        {
            var canvasposition =  uxContentSpace.TranslatePoint(position, uxGroupCanvas);

            //hit a group
            var inputHitTest = uxGroupCanvas.InputHitTest(canvasposition) as DependencyObject;

            //hit a MetaViewer
            ViewerContainer viewerContainerToHit = null;
            var dragedViewer = GetViewer(flag);
            var metaViewerHitTest = ItemCanvasHitTest(dragedViewer, position);

            if (metaViewerHitTest != null)
            {
                viewerContainerToHit = SemanticTypes.IsLandmarkItem(metaViewerHitTest.MetaViewer.Item) ? null : metaViewerHitTest;
            }

            var group = inputHitTest != null ? inputHitTest.GetFirstParent<Group>() : null;

            if (group != null)
            {
                return group;
            }
            else
            {
                return viewerContainerToHit;
            }
        }

        /// <summary>
        /// Makes the dropped landmark the only landmark child of what it landed on. Example: note N
        /// has landmark L1; dropping L2 onto N sets L1's parent to null and L2's parent to N.
        /// Landing on nothing leaves the flag's parent unchanged.
        /// </summary>
        private void TrySetLandmarkParent(Point position, ContentItem flag)
        {
            var hitElement = LandmarkHitTest(position, flag);

            if (hitElement == null)
            {
                return;
            }

            ViewModel.GetLogicalChildrenOf(hitElement.Item).Where(SemanticTypes.IsLandmarkItem).ForEach(item => { item.Parent = null; });

            flag.Parent = hitElement.Item;
        }

        /// <summary>
        /// The device's selection is cancelled only if the viewer is outside it, an idle group is
        /// deactivated, the viewer becomes active for the device's user and the device's connection
        /// handle is removed.
        /// </summary>
        private void SetViewerActive(WPFTouchPointDevice device, MetaViewer viewer)
        {
            _selectionManager.CancelActiveSelectionIfViewerNotPartOfSelection(device, GetSelectable(viewer.Item));
            _groupManager.SetGroupInactiveIfNoInteraction(device, viewer);
            _activeStatusManager.SetViewerActive(device.User, viewer);
            ConnectionHandleManager.Instance.RemoveConnectionHandle(device);
        }

        /// <summary>
        /// Clears everything the device has active: selection, idle group, active viewer and
        /// connection handle.
        /// </summary>
        public void SetViewerInactive(WPFTouchPointDevice device)
        {
            _selectionManager.CancelActiveSelection(device);
            _groupManager.SetGroupInactiveIfNoInteraction(device);
            _activeStatusManager.SetViewerInactive(device.User);
            ConnectionHandleManager.Instance.RemoveConnectionHandle(device);
        }

        /// <summary>
        /// Only the active status changes, so selection and group state stay as they are when a
        /// viewer is killed.
        /// </summary>
        private void SetViewerInactive(MetaViewer viewer)
        {
            _activeStatusManager.SetViewerInactive(viewer);
        }

        #endregion
    }
}
