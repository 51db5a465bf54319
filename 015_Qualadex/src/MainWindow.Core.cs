using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Authentication;
using InputFramework;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Dialogs;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Ink.Tools.Select;
using InputFramework.MultiUserControls.SystemInfo;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;
using InputFramework.WPFDevices.PreProcessing;
using InterchangeFormat.Sketch;
using Licensing;
using LicProtector;
using Qualadex.AppMenu;
using Qualadex.Controls;
using Qualadex.Interop.Importer;
using Qualadex.Model;
using Qualadex.PageManagement;
using Qualadex.Performance;
using Qualadex.Properties;
using Qualadex.ToolMenu;
using Qualadex.Tools.SelectTool;
using Qualadex.UndoRedo;
using Qualadex.UndoRedo.Regioning;
using Qualadex.UndoRedo.Visualization;
using Qualadex.Utilities.Importer.Paste;
using Qualadex.ViewModel;
using AppMenuCommands = Qualadex.AppMenu.AppMenuContentManager.AppMenuContentBase.AppMenuCommands;

namespace Qualadex
{
    /// <summary>
    /// The main part of the main window: it creates the session and connects the ink input, the history, the
    /// pages, the tool menus and the commands (InitializeApp), and holds what the other parts of the window use.
    /// </summary>
    public partial class MainWindow : FrameworkWindow, IDisposable
    {
        #region Commands

        /// <summary>
        /// Page navigation; the parameter is "Left", "Right", "Up", "Down" or "Overview" (show/hide the overview).
        /// </summary>
        public static readonly NotifyingRoutedUICommand Navigate = new NotifyingRoutedUICommand("Navigate", "Navigate", typeof(MainWindow));

        /// <summary>
        /// Opens the tool menu of the device that invoked the command, at that device's position.
        /// </summary>
        public static readonly NotifyingRoutedUICommand PlaceToolPalette = new NotifyingRoutedUICommand("Place tool palette", "PlaceToolPalette", typeof(MainWindow));

        /// <summary>
        /// Undo ("Undo", the default) or redo ("Redo") of the app menu user.
        /// </summary>
        public static readonly NotifyingRoutedUICommand AppMenuUndo = new NotifyingRoutedUICommand("Undo", "AppMenuUndo", typeof(MainWindow));

        /// <summary>
        /// The user of the app menu and quick access bar (mouse and keyboard): the single-user-mode user, which the
        /// history region manager registers for every technique.
        /// </summary>
        public static InteractingUser AppMenuInteractingUser => InteractingUser.SingleUserModeUser;

        public DelegateCommand PasteCommand { get; private set; }

        public DelegateCommand ClearClipboardCommand { get; private set; }

        /// <summary>
        /// Imports a file chosen in the file dialog (quick access bar).
        /// </summary>
        public DelegateCommand ImportCommand { get; private set; }

        #endregion Commands

        #region Fields

        private PageManager _pageManager;
        private HistoryManager _historyManager;
        private ToolMenuViewModelFactory _toolMenuViewModels;
        private SnappingAdapter _snappingAdapter;
        private OverviewMode _overviewMode;
        private OverviewModeManipulationStrategy _overviewModeManipulationStrategy;
        private HistoryStepVisualizer _historyStepVisualizer;
        private PerformanceMeasuresView _performanceMeasuresView;
        private MouseCursorManager _mouseCursorManager;
        private AuthenticationAdapter _authAdapter;
        private NotifyCommands _notifyCommands;
        private DispatcherTimer _clipboardTimer;
        private DispatcherTimer _autosaveTimer;

        private bool _clipboardDataAvailable;
        private bool _autosaveModelDirty;
        private bool _documentModified;
        private bool _forceClose;
        private bool _pageManagerInitializing;
        private bool _pasteInProgress;
        private bool _isDisposed;
        private DateTime _lastSingleTapTime = DateTime.MinValue;
        private Point _lastSingleTapPosition;
        private string _currentFilePath;

        #endregion Fields

        #region Constructor

        public MainWindow()
        {
            this.InitializeComponent();

            // The session exists from the start: the command line (-r) may set its background before InitializeApp.
            this.Session = new Session();
            // The licence check's result is the licence state the session (UpdateRemoteSession) reads.
            UserAuthentication.Instance.IsLicenseValid = App.Instance.IsLicenseValid;
            this.Session.IsReadOnly = !UserAuthentication.Instance.IsLicenseValid;

            this.UserNotifications = new WindowUserNotifications(this, this.uxApplicationGrid);
            this.QuickAccessBarContent = new QuickAccessBarContent();
            this.Folders = new SketchFolders();
            _authAdapter = new AuthenticationAdapter();
            _mouseCursorManager = new MouseCursorManager(this);
            _notifyCommands = new NotifyCommands();

            this.PasteCommand = new DelegateCommand(this.OnPasteCommand, p => !_pasteInProgress && _clipboardDataAvailable && this.Session?.IsReadOnly == false);
            this.ClearClipboardCommand = new DelegateCommand(this.OnClearClipboardCommand);
            _notifyCommands.Add(this.PasteCommand);
            _notifyCommands.Add(this.ClearClipboardCommand);
            this.ImportCommand = new DelegateCommand(this._OnImportAction, p => this.Session?.IsReadOnly == false && !this.IsLoadingDialogOpen);
            _notifyCommands.Add(this.ImportCommand);

            this.CommandBindings.Add(new CommandBinding(Navigate, this.OnNavigateExecuted, this.OnNavigateCanExecute));
            this.CommandBindings.Add(new CommandBinding(PlaceToolPalette, this.OnPlaceToolPaletteExecuted, this.OnPlaceToolPaletteCanExecute));
            this.CommandBindings.Add(new CommandBinding(AppMenuUndo, this.OnAppMenuUndoExecuted, this.OnAppMenuUndoCanExecute));

            // Pre-processed input of the ink canvas: taps, long presses and gestures.
            // A pen tap goes to OnSingleTap, which leaves pens with double click support alone; mouse and touch taps
            // go to OnTouchTap (mouse double click, paste menu, background selection).
            this.uxInkCanvas.AddHandler(PreProcessor.SingleTapEvent, new PreProcessor.SingleTapRoutedEventHandler((s, e) =>
            {
                if (e.Device?.DeviceType == InputFramework.DeviceDriver.DeviceType.Stylus)
                {
                    this.OnSingleTap(s, e);
                }
                else
                {
                    this.OnTouchTap(s, e);
                }
            }));
            this.uxInkCanvas.AddHandler(PreProcessor.LongDownEvent, new PreProcessor.LongDownRoutedEventHandler(this.OnLongDown));
            this.uxInkCanvas.AddHandler(PreProcessor.GestureRecognizedEvent, new PreProcessor.GestureRecognizedRoutedEventHandler(this.OnGestureRecognized));
            this.uxInkCanvas.AddHandler(SelectAdorner.SelectionPreviewGrabbedEvent, new SelectionGrabbedEventHandler(this.OnSelectionPreviewGrabbedEvent));

            this.uxToolMenuCanvas.OpenToolMenuCommand = PlaceToolPalette;
            // The open button sits small at the top left; without a size it would cover the canvas.
            var openToolMenuButton = this.uxToolMenuCanvas.uxOpenToolMenuButton;
            openToolMenuButton.HorizontalAlignment = HorizontalAlignment.Left;
            openToolMenuButton.VerticalAlignment = VerticalAlignment.Top;
            openToolMenuButton.Width = openToolMenuButton.Height = 44;
            openToolMenuButton.Margin = new Thickness(12);
            openToolMenuButton.Content = "\u270E";
            openToolMenuButton.ToolTip = Qualadex.Resources.i18n.Tx.ToolMenuCanvas_ToolTip_Open_tool_menu;
            this.uxPageQuickAccess.SizeChanged += (s, e) => this.UpdateQuickAccessBarPosition();
            this.SizeChanged += (s, e) => this.UpdateQuickAccessBarPosition();
            this.AddDocumentButtons();
        }

        #endregion Constructor

        #region Properties

        public Session Session { get; private set; }

        /// <summary>
        /// The document's view model, once InitializeApp has connected it to the canvas and the pages.
        /// </summary>
        public DocumentVM ViewModel { get; private set; }

        public PageManager PageManager => _pageManager;

        public HistoryManager HistoryManager => _historyManager;

        public InkInputManager InkInputManager { get; private set; }

        public OptionsViewModel OptionsViewModel { get; private set; }

        /// <summary>
        /// How touch acts: the multi-user touch mode of the options.
        /// </summary>
        public InteractionModes InteractionMode => this.OptionsViewModel?.NonSingleUser_TouchInteractionMode ?? InteractionModes.SingleUser;

        public IUserNotifications UserNotifications { get; }

        public QuickAccessBarContent QuickAccessBarContent { get; }

        public SketchFolders Folders { get; }

        public RemoteSketchAdapter RemoteSketchAdapter { get; private set; }

        public bool IsDocumentPasswordRequired { get; set; }

        public bool IsLoadingDialogOpen { get; set; }

        /// <summary>
        /// The open-tool-menu button is offered only where the user may draw.
        /// </summary>
        public bool MayShowOpenToolMenuButton => this.Session != null && !this.Session.IsReadOnly;

        public PerformanceMeasuresView PerformanceMeasuresView
        {
            get { return _performanceMeasuresView ?? (_performanceMeasuresView = new PerformanceMeasuresView(this)); }
        }

        #endregion Properties

        #region Initialization

        /// <summary>
        /// Creates and connects the app's parts once the window is rendered (and has its final size): ink input
        /// and devices, history with its regions and visualisations, pages and overview, tool menus, snapping,
        /// options, clipboard and autosave timers.
        /// </summary>
        private void InitializeApp()
        {
            _pageManagerInitializing = true;

            // Ink input on the canvas; every device that reaches the window becomes an ink device.
            // A down inks on the ink canvas it lands on; downs on the menus above it do not ink.
            this.InkInputManager = new InkInputManager(this);
            this.InkInputManager.DeviceAdded += this.OnInkDeviceAdded;
            WPFTouchPointDevice.DeviceAdded += this.OnWPFTouchDeviceAdded;
            // One ink contact (down to up) of a user is one undo step, e.g. an eraser's swipe over several strokes.
            this.InkInputManager.NotifyBeforeProcessingDownEvent += (s, e) => _historyManager.BeginBatch(e.Device.Device.User);
            this.AddHandler(TouchUpEvent, new EventHandler<TouchEventArgs>((s, e) => _historyManager.EndBatch((e.TouchDevice as WPFTouchPointDevice)?.User)), true);

            // History: the window must be the application's main window before the region manager is created.
            _historyManager = new HistoryManager(new SketchHistory(), this.Session.SessionModel)
            {
                UndoTechnique = Settings.Default.UndoTechnique
            };
            var historyAdorner = new HistoryVisualizationAdorner(this.uxInkCanvas);
            AdornerLayer.GetAdornerLayer(this.uxInkCanvas).Add(historyAdorner);
            _historyManager.Initialize(historyAdorner);
            _historyStepVisualizer = new HistoryStepVisualizer(_historyManager);
            _historyManager.HistoryStepVisualizer = _historyStepVisualizer;

            // Pages
            this.ViewModel = this.Session.Document;
            _pageManager = new PageManager(this, this.uxInkCanvas, this.uxApplicationGrid, true)
            {
                AlsoEnableMouseNavigationWhen = () => this.Session.IsReadOnly
            };
            _pageManager.Init();
            _pageManager.TransformAnimationStarted += this.OnPageTransformAnimationStarted;
            _pageManager.TransformAnimationCompleted += this.OnPageTransformAnimationCompleted;
            _pageManager.TransformAnimationCompleted += this.OnPageMakerTransformAnimationCompleted;
            _pageManager.OverviewModeChanged += this.OnPageOverviewChanged;
            this.ViewModel.Pages.CollectionChanged += this.OnPagesCollectionChanged;
            this.ViewModel.PropertyChanged += this.OnDocumentPropertyChanged;
            this.ViewModel.Connect(this.uxInkCanvas, _pageManager);
            this.Session.SessionModel.WhiteboardModel.Strokes.CollectionChanged += (s, e) => _documentModified = true;
            this.Session.SessionModel.WhiteboardModel.Content.CollectionChanged += (s, e) => _documentModified = true;
            this.Session.SessionModel.WhiteboardModel.BackgroundContent.CollectionChanged += (s, e) => _documentModified = true;

            _overviewMode = new OverviewMode();
            this.uxApplicationGrid.Children.Insert(this.uxApplicationGrid.Children.IndexOf(this.uxInkCanvas) + 1, _overviewMode);
            _overviewMode.Init();
            _overviewModeManipulationStrategy = new OverviewModeManipulationStrategy(_pageManager);

            // The page layers follow the canvas view.
            this.ApplyViewTransform();
            this.uxInkCanvas.InnerRenderTransformChanged += (s, e) => this.ApplyViewTransform();
            this.uxBackgroundLayer.ItemsSource = this.ViewModel.BackgroundContent;
            this.uxContentLayer.ItemsSource = this.ViewModel.Content;
            this.uxStrokeDebugView.Strokes = () => this.Session.SessionModel.WhiteboardModel.Strokes;
            this.UpdatePageBackground();

            // Tool menus, one per user
            _toolMenuViewModels = new ToolMenuViewModelFactory(_historyManager, this.InkInputManager);
            this.uxToolMenuCanvas.ToolMenuViewModels = _toolMenuViewModels;

            // Snapping of moved selections to the background's cells and guides
            _snappingAdapter = new SnappingAdapter
            {
                GetVisibleRect = this.GetVisibleRect,
                CurrentDocument = this.ViewModel
            };
            // A drag of a selection asks the adapter for its strategy; the adapter reads the adorner's selection as a
            // SketchSelection (the framework's select tool selects strokes, no content elements).
            SelectAdorner.GetSnappingController = adorner =>
            {
                if (adorner.Selection is System.Windows.Ink.StrokeCollection strokes)
                {
                    adorner.Selection = new SketchSelection(strokes, Enumerable.Empty<ContentVM>());
                }
                return _snappingAdapter.GetSnappingController(adorner);
            };
            SelectAdorner.GetDropFittingStrategy = _snappingAdapter.GetDropFittingStrategy;
            // A finished move or scale of a selection (snapped or dropped into a cell) moves its strokes' models: one undo step.
            SelectAdorner.SelectionTransformed = (strokes, transformation) =>
            {
                _historyManager.BeginBatch(UserContext.CurrentUser);
                this.ViewModel.TransformStrokes(strokes, transformation);
                _historyManager.EndBatch(UserContext.CurrentUser);
            };

            // Options
            this.OptionsViewModel = new OptionsViewModel(this.IsWallWindow);
            this.OptionsViewModel.PropertyChanged += (s, e) => this.ApplyInteractionMode();

            // Devices: the device layer adds the pointer devices and the mouse.
            new InputFrameworkFacade().LoadPointerDeviceAndMouseDeviceDrivers(this);

            // The users' colour scheme is read from the application resources before the first device gets a colour.
            Qualadex.Utilities.InputDeviceColorScheme colorScheme = Qualadex.Utilities.InputDeviceColorScheme.Instance;

            _clipboardTimer = new DispatcherTimer { Interval = Settings.Default.ClipboardCheckInterval };
            _clipboardTimer.Tick += this.OnClipboardCheckerTick;
            _clipboardTimer.Start();

            _autosaveTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
            _autosaveTimer.Tick += this.OnAutosaveTimerTick;
            _autosaveTimer.Start();

            // Without a licence (or after the sign-in) the session may turn read-only: no ink and no tool menus then.
            this.Session.PropertyChanged += this.OnSessionPropertyChanged;
            this.ApplyReadOnlyState();
            _pageManager.CenterCurrentPage();

            this.UpdateRemoteSession().Forget();
        }

        private void OnIsWallWindowChanged(object sender, EventArgs e)
        {
            this.OptionsViewModel.IsWallMode = this.IsWallWindow;
            this.ApplyInteractionMode();
            this.UpdateQuickAccessBarPosition();
        }

        /// <summary>
        /// Applies the multi-user touch mode: with "touch moves the canvas" one finger pans the pages and the touch
        /// user has no tool menu; with "full tooling" touch draws like a pen.
        /// </summary>
        private void ApplyInteractionMode()
        {
            if (_pageManager == null)
            {
                return;
            }

            bool touchNavigationOnly = this.InteractionMode == InteractionModes.MultiUser_TouchNavigationOnly;
            _pageManager.IsSingleTouchNavigationEnabled = touchNavigationOnly;
            this.InkInputManager.HandleTouchLikeStylus = !touchNavigationOnly;
            if (touchNavigationOnly)
            {
                this.uxToolMenuCanvas.DisableTouchToolMenu();
            }
            else
            {
                this.uxToolMenuCanvas.EnableTouchToolMenu();
            }
        }

        /// <summary>
        /// The window title: the document name, and the state of the licence.
        /// </summary>
        private void UpdateTitleBarInfoText()
        {
            string title = "Sketch";
            if (!string.IsNullOrEmpty(this.Session?.SessionDisplayName))
            {
                title = this.Session.SessionDisplayName + " - " + title;
            }
            if (this.Session?.IsReadOnly == true)
            {
                title += " (read-only: no valid licence)";
            }
            this.Title = title;
        }

        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Session.IsReadOnly))
            {
                this.ApplyReadOnlyState();
            }
        }

        private void ApplyReadOnlyState()
        {
            this.InkInputManager.IsEnabled = !this.Session.IsReadOnly && !_pageManager.OverviewModeEnabled;
            this.uxToolMenuCanvas.ShowOpenToolMenuButton = this.MayShowOpenToolMenuButton;
            if (this.Session.IsReadOnly)
            {
                this.uxToolMenuCanvas.HideAllToolMenus();
            }
            this.UpdateTitleBarInfoText();
            Navigate.RaiseCanExecuteChanged();
        }

        private void OnDocumentPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DocumentVM.PageBackground))
            {
                this.UpdatePageBackground();
            }
        }

        /// <summary>
        /// The page background, the background items and the debug views are drawn in the canvas's data space.
        /// </summary>
        private void ApplyViewTransform()
        {
            Transform view = this.uxInkCanvas.InnerRenderTransform;
            this.uxPageBackgroundBrush.Transform = view;
            this.uxPageFrameBrush.Transform = view;
            this.uxBackgroundLayer.ViewTransform = view;
            this.uxContentLayer.RenderTransform = view;
            this.uxTextInputIndicator.ViewTransform = view;
            this.uxQuadTreeDebugView.ViewTransform = view;
            this.uxStrokeDebugView.ViewTransform = view;
        }

        /// <summary>
        /// The part of the data space shown in the window.
        /// </summary>
        private Rect GetVisibleRect()
        {
            Point topLeft = this.uxInkCanvas.GetInnerCanvasPosition(new Point(0, 0), this.uxInkCanvas);
            Point bottomRight = this.uxInkCanvas.GetInnerCanvasPosition(new Point(this.uxInkCanvas.ActualWidth, this.uxInkCanvas.ActualHeight), this.uxInkCanvas);
            return new Rect(topLeft, bottomRight);
        }

        private void UpdateQuickAccessBarPosition()
        {
            // On a wall the bar sits at the side, so the editing area is the window without it.
            double barWidth = this.uxPageQuickAccess.IsVisible ? this.uxPageQuickAccess.ActualWidth : 0;
            this.QuickAccessBarContent.Position = (this.ActualWidth - barWidth) / 2;
        }

        private void SetPageQuickAccessVisibility(bool visible)
        {
            this.QuickAccessBarContent.IsVisible = visible;
            this.uxPageQuickAccess.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        #endregion Initialization

        #region Commands

        private void OnNavigateCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _pageManager != null && !_pageManager.IsPerformingAnimations && this.GetNavigationTarget(e.Parameter as string) != null;
        }

        private void OnNavigateExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string direction = e.Parameter as string;
            if (direction == "Overview")
            {
                if (_pageManager.OverviewModeEnabled)
                {
                    _pageManager.HideOverview();
                }
                else
                {
                    this.uxToolMenuCanvas.HideAllToolMenus();
                    _pageManager.ShowOverview();
                }
                return;
            }

            PageVM target = this.GetNavigationTarget(direction);
            if (target != null)
            {
                _pageManager.NavigateTo(_pageManager.GetPageCenter(target));
            }
        }

        /// <summary>
        /// The page next to the current one in the direction, if it lies in the world; for "Overview" the current page.
        /// </summary>
        private PageVM GetNavigationTarget(string direction)
        {
            PageVM current = _pageManager?.CurrentPage;
            if (current == null)
            {
                return null;
            }

            PageVM target;
            switch (direction)
            {
                case "Overview":
                    return current;
                case "Left":
                    target = new PageVM(current.Row, current.Column - 1);
                    break;
                case "Right":
                    target = new PageVM(current.Row, current.Column + 1);
                    break;
                case "Up":
                    target = new PageVM(current.Row - 1, current.Column);
                    break;
                case "Down":
                    target = new PageVM(current.Row + 1, current.Column);
                    break;
                default:
                    return null;
            }
            return !_pageManager.OverviewModeEnabled && _pageManager.PageInWorld(target) ? target : null;
        }

        private void OnPlaceToolPaletteCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _pageManager != null && !_pageManager.OverviewModeEnabled && this.Session?.IsReadOnly == false;
        }

        private void OnPlaceToolPaletteExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            WPFTouchPointDevice device = (e.Parameter as CommandParameterObject)?.Device as WPFTouchPointDevice
                                         ?? UserContext.CurrentDevice
                                         ?? this.InkInputManager.Devices.Select(d => d.Device).FirstOrDefault();
            if (device == null)
            {
                return;
            }

            Point position = new Point(this.ActualWidth / 2, this.ActualHeight / 2);
            TouchPoint touchPoint = device.GetTouchPoint(this);
            if (touchPoint != null)
            {
                position = touchPoint.Position;
            }
            this.uxToolMenuCanvas.CreateToolMenu(this.PointToScreen(position), device, true);
        }

        private void OnAppMenuUndoCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _historyManager != null && _historyManager.IsActivated && this.Session?.IsReadOnly == false
                           && (IsRedo(e.Parameter) ? _historyManager.NextRedoStep(AppMenuInteractingUser) : _historyManager.NextUndoStep(AppMenuInteractingUser)) != null;
        }

        private void OnAppMenuUndoExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ToolMenuViewModel viewModel = _toolMenuViewModels.Get(AppMenuInteractingUser);
            CommandHelper.ExecuteCommand(viewModel.UnDo, parameter: new CommandParameterObject(IsRedo(e.Parameter) ? "Redo" : "Undo"));
        }

        private static bool IsRedo(object parameter)
        {
            return (parameter as string ?? (parameter as CommandParameterObject)?.Parameter) == "Redo";
        }

        #endregion Commands

        #region Paste, import and clipboard

        private async void OnPasteCommand(CommandParameterObject parameter)
        {
            PasteMenu menu = this.uxMenuCanvas.Children.OfType<PasteMenu>().FirstOrDefault();
            Point position = menu != null
                ? this.uxInkCanvas.GetInnerCanvasPosition(menu.TranslatePoint(new Point(0, 0), this), this)
                : this.uxInkCanvas.GetInnerCanvasPosition(new Point(this.ActualWidth / 2, this.ActualHeight / 2), this);
            this.RemovePasteMenu();

            try
            {
                await this.PlaceItem(Clipboard.GetDataObject(), position);
            }
            catch (Exception ex)
            {
                await this.ShowExceptionAsync(InputFramework.MultiUserControls.Resources.i18n.CommonTx.Paste_Error_Message_Cannot_paste_selected_file,
                    InputFramework.MultiUserControls.Resources.i18n.CommonTx.Paste_Error_Title_Paste_failed, ex);
            }
        }

        private void OnClearClipboardCommand(CommandParameterObject parameter)
        {
            Clipboard.Clear();
            _clipboardDataAvailable = false;
            this.RemovePasteMenu();
        }

        /// <summary>
        /// Pastes the data at the position (data space) through the paste handler that accepts it.
        /// </summary>
        private async Task PlaceItem(IDataObject data, Point position)
        {
            if (data == null || !PasteFactory.Instance.CanPaste(data, out IPasteHandler handler))
            {
                return;
            }

            _pasteInProgress = true;
            try
            {
                using (this.ShowProcessingFeedback())
                {
                    await handler.PasteAsync(data, position, this.ViewModel);
                }
            }
            finally
            {
                _pasteInProgress = false;
                _notifyCommands.CanExecuteChanged();
            }
        }

        private void RemovePasteMenu()
        {
            foreach (PasteMenu menu in this.uxMenuCanvas.Children.OfType<PasteMenu>().ToList())
            {
                this.uxMenuCanvas.Children.Remove(menu);
            }
        }

        /// <summary>
        /// Closes the menus opened over the canvas (paste menu); the tool menus too when asked.
        /// </summary>
        private Task HideMenu(bool hideToolMenus)
        {
            this.RemovePasteMenu();
            if (hideToolMenus)
            {
                this.uxToolMenuCanvas.HideAllToolMenus();
            }
            return Task.CompletedTask;
        }

        #endregion Paste, import and clipboard

        #region Input helpers

        /// <summary>
        /// A mouse double click leaves the dots of its clicks as tiny strokes; they are removed again. The strokes
        /// removed are the newest strokes that lie within the double click distance of the position.
        /// </summary>
        private void UndoLastDot(WPFTouchPointDevice device, Point position)
        {
            var strokes = this.Session.SessionModel.WhiteboardModel.Strokes;
            double threshold = WindowsSystemParameters.DoubleClickThresholdinPx;
            Rect area = new Rect(position.X - threshold, position.Y - threshold, 2 * threshold, 2 * threshold);
            InteractingUser user = device?.User ?? UserContext.CurrentUser;

            _historyManager.BeginBatch(user);
            try
            {
                while (strokes.Count > 0 && area.Contains(strokes[strokes.Count - 1].TransformedBounds))
                {
                    strokes.RemoveAt(strokes.Count - 1);
                }
            }
            finally
            {
                _historyManager.EndBatch(user);
            }
        }

        /// <summary>
        /// Centre of the user's tool menu in data space; null when the user has no menu shown.
        /// </summary>
        public Point? GetToolMenuPositionInDataSpace(WPFTouchPointDevice device)
        {
            if (device == null)
            {
                return null;
            }

            ToolMenu.ToolMenu menu = this.uxToolMenuCanvas.GetToolMenu(device);
            if (menu == null || !menu.IsVisible)
            {
                return null;
            }

            Point center = menu.TranslatePoint(new Point(menu.ActualWidth / 2, menu.ActualHeight / 2), this);
            return this.uxInkCanvas.GetInnerCanvasPosition(center, this);
        }

        private Point? GetFileDialogPosition()
        {
            return this.GetMessageBoxPosition();
        }

        /// <summary>
        /// Where dialogs open: the centre of the window, in window coordinates.
        /// </summary>
        private Point? GetMessageBoxPosition()
        {
            return new Point(this.ActualWidth / 2, this.ActualHeight / 2);
        }

        #endregion Input helpers

        #region Notifications

        private IDisposable ShowProcessingFeedback()
        {
            return this.UserNotifications.ShowProcessingFeedback();
        }

        private Task ShowErrorAsync(string description, string title)
        {
            return this.UserNotifications.ShowErrorAsync(description, title);
        }

        private Task ShowExceptionAsync(string description, string title, Exception exception)
        {
            Trace.TraceError(description + ": " + exception);
            return this.UserNotifications.ShowExceptionAsync(description, title, exception);
        }

        private Task DisplayLoadSessionExceptionAsync(Exception exception, string documentName)
        {
            return this.ShowExceptionAsync(string.Format("The document {0} could not be opened.", documentName),
                InputFramework.MultiUserControls.Resources.i18n.CommonTx.Error_Title_Application_error, exception);
        }

        #endregion Notifications

        #region Save and load

        /// <summary>
        /// The file type of Sketch documents in the file dialogs.
        /// </summary>
        private static readonly FileDialogFilter SketchFileFilter = new FileDialogFilter(SketchFile.Extension, "Sketch document", "*." + SketchFile.Extension);

        /// <summary>
        /// The app menu's document entries, at the start of the quick access bar: New, Open, Save (quick save)
        /// and Save as.
        /// </summary>
        private void AddDocumentButtons()
        {
            var entries = new[]
            {
                Tuple.Create(InputFramework.MultiUserControls.Resources.i18n.CommonTx.Menu_New, InputFramework.MultiUserControls.Resources.i18n.CommonTx.Menu_ToolTip_Create_a_new_document,
                    new DelegateCommand(p => this.StartNewSession())),
                Tuple.Create(InputFramework.MultiUserControls.Resources.i18n.CommonTx.Menu_Open, InputFramework.MultiUserControls.Resources.i18n.CommonTx.Menu_ToolTip_Open_an_existing_document,
                    new DelegateCommand(p => this.StartOpenSession())),
                Tuple.Create("Save", InputFramework.MultiUserControls.Resources.i18n.CommonTx.QuickAccessBar_Save_Quick_save_of_the_current_document,
                    new DelegateCommand(p => this.StartQuickSave())),
                Tuple.Create(InputFramework.MultiUserControls.Resources.i18n.CommonTx.Menu_Save_as, InputFramework.MultiUserControls.Resources.i18n.CommonTx.Menu_ToolTip_Save_document_as,
                    new DelegateCommand(p => this.StartSaveSession().Forget()))
            };
            for (int i = 0; i < entries.Length; i++)
            {
                this.uxPageQuickAccess.Children.Insert(i, new System.Windows.Controls.Button
                {
                    Content = entries[i].Item1,
                    ToolTip = entries[i].Item2,
                    Command = entries[i].Item3
                });
            }
        }

        /// <summary>
        /// Asks to save unsaved changes before the command replaces or closes the document; false when the user cancels.
        /// </summary>
        private async Task<bool> CheckToContinueBeforeClosingSession(AppMenuCommands command)
        {
            if (!_documentModified || this.Session.IsReadOnly)
            {
                return true;
            }

            bool? save = await this.UserNotifications.AskYesOrNoOrCancel("Do you want to save the changes to the document?", this.Title, true);
            if (save == null)
            {
                return false;
            }
            if (save == true)
            {
                await this.StartSaveSession();
                return !_documentModified;
            }
            return true;
        }

        /// <summary>
        /// Replaces the document by an empty one, once unsaved changes are saved or given up.
        /// </summary>
        private async void StartNewSession()
        {
            if (!await this.CheckToContinueBeforeClosingSession(AppMenuCommands.New))
            {
                return;
            }

            this.ReplaceDocument(new SessionModel());
            _currentFilePath = null;
            this.Session.IsRemote = false;
            this.Session.SessionDisplayName = "Sketch";
            this.UpdateTitleBarInfoText();
        }

        /// <summary>
        /// Asks for a .sketch file and opens it, once unsaved changes are saved or given up.
        /// </summary>
        private async void StartOpenSession()
        {
            if (!await this.CheckToContinueBeforeClosingSession(AppMenuCommands.Open))
            {
                return;
            }

            var dialog = new FileDialog(FileDialogMode.Open, InputFramework.MultiUserControls.Resources.i18n.CommonTx.Menu_Open, this.GetFileDialogPosition())
            {
                DefaultExtension = SketchFile.Extension,
                InitialDirectory = this.Folders.CurrentFolder,
                Filters = new List<FileDialogFilter> { SketchFileFilter }
            };
            string path = dialog.ShowDialog();
            if (path == null)
            {
                return;
            }

            try
            {
                await this.DoLoadSession(path, null, null, null);
            }
            catch (Exception ex)
            {
                await this.DisplayLoadSessionExceptionAsync(ex, Path.GetFileName(path));
            }
        }

        /// <summary>
        /// Saves to the file the document came from or was last saved to; asks for a file the first time.
        /// </summary>
        private async void StartQuickSave()
        {
            if (_currentFilePath == null)
            {
                await this.StartSaveSession();
                return;
            }

            await this.SaveSessionWithFeedbackAsync(_currentFilePath);
        }

        /// <summary>
        /// Asks for a .sketch file and saves the document there.
        /// </summary>
        private async Task StartSaveSession()
        {
            var dialog = new FileDialog(FileDialogMode.Save, InputFramework.MultiUserControls.Resources.i18n.CommonTx.Menu_Save_as, this.GetFileDialogPosition(), false)
            {
                DefaultExtension = SketchFile.Extension,
                InitialDirectory = this.Folders.CurrentFolder ?? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                DefaultFileName = Path.GetFileName(_currentFilePath ?? this.Session.SessionDisplayName + "." + SketchFile.Extension),
                Filters = new List<FileDialogFilter> { SketchFileFilter }
            };
            string path = dialog.ShowDialog();
            if (path == null)
            {
                return;
            }

            this.Folders.TrySetCurrentFolderFromPathToFile(path);
            await this.SaveSessionWithFeedbackAsync(path);
        }

        private async Task SaveSessionWithFeedbackAsync(string path)
        {
            try
            {
                using (this.ShowProcessingFeedback())
                {
                    byte[] thumbnail = this.RenderThumbnail();
                    SketchDocument document = SketchFile.ToDocument(this.Session.SessionModel);
                    await Task.Run(() => SketchFile.Save(path, document, thumbnail));
                }
                _currentFilePath = path;
                _documentModified = false;
                this.Session.SessionDisplayName = Path.GetFileNameWithoutExtension(path);
                this.UpdateTitleBarInfoText();
            }
            catch (Exception ex)
            {
                await this.ShowExceptionAsync(string.Format("The document could not be saved to {0}.", path),
                    InputFramework.MultiUserControls.Resources.i18n.CommonTx.Error_Title_Application_error, ex);
            }
        }

        /// <summary>
        /// The picture of the board stored as thumbnail.png in a .sketch package.
        /// </summary>
        private byte[] RenderThumbnail()
        {
            int width = Math.Max(1, (int)this.uxApplicationGrid.ActualWidth);
            int height = Math.Max(1, (int)this.uxApplicationGrid.ActualHeight);
            var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this.uxApplicationGrid);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Opens a document: a .sketch file replaces the pages, strokes, elements and background of the session; a
        /// remote document (sketch URL) joins the session to it, keeping the images and messages not yet sent.
        /// </summary>
        private async Task DoLoadSession(string url, SecureString password, List<Uri> inFlightImages, List<object> unsentMessages)
        {
            if (File.Exists(url))
            {
                SessionModel loaded;
                using (this.ShowProcessingFeedback())
                {
                    loaded = await Task.Run(() => SketchFile.Load(url));
                }
                this.ReplaceDocument(loaded);
                _currentFilePath = url;
                this.Folders.TrySetCurrentFolderFromPathToFile(url);
                this.Session.IsRemote = false;
                this.Session.SessionDisplayName = Path.GetFileNameWithoutExtension(url);
            }
            else
            {
                DocumentUrl documentUrl = new DocumentUrl(url);
                this.RemoteSketchAdapter?.Dispose();
                this.RemoteSketchAdapter = new RemoteSketchAdapter(documentUrl.DocumentId, inFlightImages, unsentMessages);
                this.Session.IsRemote = true;
                this.Session.Password = password;
                this.Session.SessionDisplayName = documentUrl.DocumentId;
                // A change the adapter cannot merge reloads the document (UpdateRemoteSession).
                this.RemoteSketchAdapter.ReloadRequired += (s, e) => this.UpdateRemoteSession().Forget();
                await this.RemoteSketchAdapter.OpenAsync(this.Session.SessionModel.WhiteboardModel);
            }
            this.UpdateTitleBarInfoText();
        }

        /// <summary>
        /// Puts the source's page grid, pages, strokes, elements and background into the open session. The
        /// history starts anew: what the document holds is known to it but not undoable.
        /// </summary>
        private void ReplaceDocument(SessionModel source)
        {
            SessionModel model = this.Session.SessionModel;
            _historyManager.Unregister();

            model.PageWidth = source.PageWidth;
            model.PageHeight = source.PageHeight;
            model.HorizontalPages = source.HorizontalPages;
            model.VerticalPages = source.VerticalPages;

            // The view model keeps the model's pages; like a new document, a document has at least one page.
            this.ViewModel.Pages.Clear();
            foreach (PageModel page in source.Pages)
            {
                this.ViewModel.Pages.Add(new PageVM(page));
            }
            if (this.ViewModel.Pages.Count == 0)
            {
                this.ViewModel.Pages.Add(new PageVM(0, 0));
            }

            ReplaceItems(model.WhiteboardModel.Strokes, source.WhiteboardModel.Strokes);
            ReplaceItems(model.WhiteboardModel.Content, source.WhiteboardModel.Content);
            ReplaceItems(model.WhiteboardModel.BackgroundContent, source.WhiteboardModel.BackgroundContent);
            _historyManager.Register(model.WhiteboardModel);

            model.PageBackgroundUrl = source.PageBackgroundUrl;
            if (source.PageBackgroundUrl != null)
            {
                this.ViewModel.SetPageBackgroundAsync(new Uri(source.PageBackgroundUrl, UriKind.RelativeOrAbsolute)).Forget();
            }

            this.ViewModel.CurrentPage = this.ViewModel.OrderedPages.First();
            _documentModified = false;
        }

        private static void ReplaceItems<T>(ICollection<T> target, IEnumerable<T> items)
        {
            target.Clear();
            foreach (T item in items.ToList())
            {
                target.Add(item);
            }
        }

        /// <summary>
        /// Writes the document to the autosave folder once a minute, when pens or touches were used since the last time.
        /// </summary>
        private async void OnAutosaveTimerTick(object sender, EventArgs e)
        {
            if (!_autosaveModelDirty || this.Session == null)
            {
                return;
            }
            _autosaveModelDirty = false;

            string folder = string.IsNullOrEmpty(Settings.Default.AutosaveFolderPath)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalnezo", "Sketch", "Autosave")
                : Settings.Default.AutosaveFolderPath;
            try
            {
                Directory.CreateDirectory(folder);
                byte[] thumbnail = this.RenderThumbnail();
                SketchDocument document = SketchFile.ToDocument(this.Session.SessionModel);
                await Task.Run(() => SketchFile.Save(Path.Combine(folder, "autosave." + SketchFile.Extension), document, thumbnail));
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Autosave failed: " + ex);
            }
        }

        #endregion Save and load

        #region Dispose

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            _clipboardTimer?.Stop();
            _autosaveTimer?.Stop();
            WPFTouchPointDevice.DeviceAdded -= this.OnWPFTouchDeviceAdded;
            _overviewModeManipulationStrategy?.Dispose();
            _overviewMode?.Dispose();
            this.ViewModel?.Disconnect();
            _pageManager?.Dispose();
            _historyManager?.HistoryRegionManager?.Dispose();
            this.RemoteSketchAdapter?.Dispose();
            _mouseCursorManager.Dispose();
            Qualadex.Plugins.PluginManager.Instance.Dispose();
        }

        #endregion Dispose

        #region Helper classes

        /// <summary>
        /// A routed UI command whose CanExecute can be re-queried on demand.
        /// </summary>
        public class NotifyingRoutedUICommand : RoutedUICommand
        {
            public NotifyingRoutedUICommand(string text, string name, Type ownerType) : base(text, name, ownerType)
            {
            }

            public void RaiseCanExecuteChanged()
            {
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// The window's delegate commands whose CanExecute depends on the session state.
        /// </summary>
        private class NotifyCommands
        {
            private readonly List<DelegateCommand> _commands = new List<DelegateCommand>();

            public void Add(DelegateCommand command)
            {
                _commands.Add(command);
            }

            public void CanExecuteChanged()
            {
                foreach (DelegateCommand command in _commands)
                {
                    command.RaiseCanExecuteChanged();
                }
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// The licence state as the sign-in sees it, for telemetry.
        /// </summary>
        private class AuthenticationAdapter
        {
            /// <summary>
            /// Installed but not yet activated: neither a licence nor a sign-in.
            /// </summary>
            public bool IsPreInstallMode => !App.Instance.IsLicenseValid && UserAuthentication.Instance.Status != Login.LoginStates.LoggedIn;

            /// <summary>
            /// Running on a demo licence of the device.
            /// </summary>
            public bool IsDeviceDemo => GalroTixLicense.GetIsDemo(GalroTixApplications.Sketch);
        }

        #endregion Helper classes
    }
}
