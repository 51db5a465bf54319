using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

using Authentication;

using InputFramework;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.SystemInfo;
using InputFramework.MultiUserControls.Controls.AppMenu;
using InputFramework.MultiUserControls.Controls.SlidingPanel;
using InputFramework.MultiUserControls.Files;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

using Licensing;

using Localization;

using Pinboard.AppMenu;
using Pinboard.Export;
using Pinboard.Plugins;
using Pinboard.Properties;
using Pinboard.Undo;
using Pinboard.View;

using RemoteCollaboration;

namespace Pinboard
{
    /// <summary>
    /// The main window and hub of Pinboard: it creates the document (ViewModelManager) before its content, the
    /// wall (MainView/WallView, whose page manager it serves), the ink tools, the undo history, the app menu and
    /// quick access bar, the plug-ins and, when remote collaboration is on, the remote adapter; it carries out
    /// the commands of the ViewModelManager (MainWindow.Commands.cs).
    /// </summary>
    public partial class MainWindow : FrameworkWindow, INotifyPropertyChanged
    {
        public const string DefaultSessionName = "Pinboard";

        private AppInteractionMode _interactionMode = AppInteractionMode.Mouse;
        private bool _isAppMenuPageOpen;
        private VerticalAlignment _menuItemsVerticalAlignment;
        private RemoteFlowAdapter _remoteFlowAdapter;
        private readonly InkingToolsManager _inkingToolsManager;

        private readonly Performance.PerformanceView _performanceView;

        public MainWindow()
        {
            // The wall's page manager and the app menu reach this window through Instance while it is built.
            Instance = this;

            this.GlobalSettings = new GlobalSettings();
            this.OptionsViewModel = new OptionsViewModel(LibConfig.Instance.UseWallWindow && Licensing.GalroTixLicense.Config.IsWallModeEnabled);
            this.AppMenuContent = new AppMenuViewModel();
            this.QuickAccessBarContent = new QuickAccessBarViewModel();
            this.SlidingPanels = new ObservableCollection<SlidingPanel>();

            // The document exists before the content: MainView registers the wall on it when it is created.
            ViewModelManager.Initialize(
                Settings.Default.SaveLoadFolderPath,
                Path.Combine(Settings.Default.SaveLoadFolderPath, "Autosave"),
                DefaultSessionName,
                JalnezoFileType.GetCurrentAppFileExtension());

            this.InitializeComponent();

            this.UserNotifications = new UserNotifications(this, this.uxFeedbackHost);
            ExportHandler.Instance.UserNotifications = this.UserNotifications;

            _inkingToolsManager = new InkingToolsManager(this, this.uxMainView.uxWallView);
            this.InkInputManager = _inkingToolsManager.InkInputManager;
            // The wall and everything on it follow the document's read-only state (set by the licence check), ink input with it.
            this.uxMainView.uxWallView.SetBinding(WallView.IsReadOnlyProperty, new System.Windows.Data.Binding(nameof(ViewModelManager.IsReadOnly)) { Source = ViewModelManager.Instance });

            this.HistoryManager = HistoryManager.Instance;
            this.HistoryManager.UserNotifications = this.UserNotifications;
            this.HistoryManager.InitializeHistoryManager(UndoTechnique.UserUndo, ViewModelManager.Instance.ActiveViewModel as ViewModel);
            this.HistoryManager.RegisterHistoryManager();

            if (this.IsRemoteCollaborationEnabled)
            {
                _remoteFlowAdapter = new RemoteFlowAdapter(
                    ViewModelManager.Instance,
                    this.HistoryManager,
                    this.Dispatcher,
                    e => this.ShowExceptionAsync(e.Message, CommonTx.Error_Title_Application_error, e),
                    this.UserNotifications,
                    this.AskForDocumentPassword);
                _remoteFlowAdapter.RemoteStatusPropertyChanged += (s, e) => ViewModelManager.Instance.RemoteStatus = _remoteFlowAdapter.RemoteStatus;
            }

            this.ConnectCommands();

            // The touch mode of the options: touch moves the canvas (and does not draw) or works like a pen.
            this.OptionsViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(OptionsViewModel.InteractionMode))
                {
                    this.ApplyTouchInteractionMode();
                }
            };
            this.Loaded += (s, e) => this.ApplyTouchInteractionMode();

            // The performance overlay, shown and hidden with Ctrl+I as in Qualadex.
            _performanceView = new Performance.PerformanceView(this.InkInputManager, ViewModelManager.Instance);
            this.uxRootGrid.Children.Add(_performanceView);
            this.PreviewKeyDown += this.OnMainWindowPreviewKeyDown;

            // The menu alignment of a display edition (App.LaunchMainWindow) applies to the entries, which it may switch.
            this.MenuItemsVerticalAlignment = AppMenuPropertyDefaults.DefaultMenuItemsVerticalAlignment;
            this.uxSwitchMenuAlignment.Visibility = AppMenuPropertyDefaults.IsSwitchingMenuAlignmentAllowed ? Visibility.Visible : Visibility.Collapsed;
            this.AppMenuContent.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(AppMenuViewModel.CurrentSelectedItem))
                {
                    this.IsAppMenuPageOpen = this.AppMenuContent.CurrentSelectedItem != null;
                }
            };

            this.Loaded += this.OnMainWindowLoaded;
            this.Closing += this.OnMainWindowClosing;
            this.IsWallWindowChanged += (s, e) => AppMenuContentManager.Instance.CreateAppMenu(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when InteractionMode changes.
        /// </summary>
        public event EventHandler InteractionModeChanged;

        public static MainWindow Instance { get; private set; }

        public GlobalSettings GlobalSettings { get; }

        public OptionsViewModel OptionsViewModel { get; }

        public AppMenuViewModel AppMenuContent { get; }

        public QuickAccessBarViewModel QuickAccessBarContent { get; }

        public ObservableCollection<SlidingPanel> SlidingPanels { get; }

        public UserNotifications UserNotifications { get; }

        public InkInputManager InkInputManager { get; }

        private void ApplyTouchInteractionMode()
        {
            bool touchMovesCanvas = this.OptionsViewModel.InteractionMode == TouchInteractionModes.MoveCanvas;
            this.uxMainView.uxWallView.PageManager.IsSingleTouchNavigationEnabled = touchMovesCanvas;
            this.InteractionMode = touchMovesCanvas ? AppInteractionMode.Touch : AppInteractionMode.Mouse;
        }

        private void OnMainWindowPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.I && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (_performanceView.IsVisible)
                {
                    _performanceView.Hide();
                }
                else
                {
                    _performanceView.Show();
                }
                e.Handled = true;
            }
        }

        public HistoryManager HistoryManager { get; }

        public VerticalAlignment MenuItemsVerticalAlignment
        {
            get { return _menuItemsVerticalAlignment; }
            private set
            {
                _menuItemsVerticalAlignment = value;
                this.OnPropertyChanged(nameof(MenuItemsVerticalAlignment));
            }
        }

        /// <summary>
        /// Whether remote collaboration is on: by the application's setting or by the remote configuration.
        /// </summary>
        public bool IsRemoteCollaborationEnabled
        {
            get
            {
                using (var configuration = new RemoteConfiguration())
                {
                    return Settings.Default.IsRemoteCollaborationEnabled || configuration.RemoteCollaborationEnabled;
                }
            }
        }

        /// <summary>
        /// Whether the pages of the presenter follow this user (remote documents only).
        /// </summary>
        public bool IsFollowMeEnabled => _remoteFlowAdapter?.IsFollowMeEnabled ?? false;

        /// <summary>
        /// What touch does on a desktop: Mouse (touch moves the canvas) or Touch (touch draws like the pen).
        /// </summary>
        public AppInteractionMode InteractionMode
        {
            get { return _interactionMode; }
            set
            {
                if (_interactionMode == value)
                {
                    return;
                }

                _interactionMode = value;
                this.InkInputManager.HandleTouchLikeStylus = value == AppInteractionMode.Mouse;
                this.OnPropertyChanged(nameof(InteractionMode));
                this.InteractionModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// True while a page of the app menu is open.
        /// </summary>
        public bool IsAppMenuPageOpen
        {
            get { return _isAppMenuPageOpen; }
            private set
            {
                _isAppMenuPageOpen = value;
                this.OnPropertyChanged(nameof(IsAppMenuPageOpen));
            }
        }

        /// <summary>
        /// The Pinboard window that holds the element (null when none does).
        /// </summary>
        public static MainWindow GetWindow(DependencyObject element)
        {
            return Window.GetWindow(element) as MainWindow ?? Instance;
        }

        /// <summary>
        /// Closes the open page of the app menu; with collapse also the menu's entries.
        /// </summary>
        public Task HideMenu(bool collapse)
        {
            return this.Dispatcher.InvokeAsync(() =>
            {
                // The page that hides the menu still reads the selection when its await returns (e.g. the
                // export page's settings): the page is hidden now, the selection cleared after that.
                this.IsAppMenuPageOpen = false;
                this.Dispatcher.BeginInvoke(new Action(() => this.AppMenuContent.CurrentSelectedItem = null), System.Windows.Threading.DispatcherPriority.Background);
                if (collapse)
                {
                    this.uxAppMenuEntries.Visibility = Visibility.Collapsed;
                }
            }).Task;
        }

        /// <summary>
        /// Where file dialogs open: beside the app menu, at the top of the window's content.
        /// </summary>
        public Point? GetFileDialogPosition()
        {
            if (!this.IsLoaded)
            {
                return null;
            }

            Point menuCorner = this.uxAppMenu.TranslatePoint(new Point(this.uxAppMenu.ActualWidth, 0), this.uxRootGrid);
            return this.uxRootGrid.PointToScreen(menuCorner);
        }

        /// <summary>
        /// Checks the Brainstorm licence. Without one (the licence stand-in refuses every licence) the app
        /// runs unlicensed: the document is read-only and guest-disabled menu entries stay off.
        /// </summary>
        public Task LicenseCheckAsync()
        {
            GalroTixLicense.CheckLicenseResults result;
            try
            {
                result = GalroTixLicense.CheckLicense(GalroTixApplications.Brainstorm);
            }
            catch (Exception e)
            {
                Trace.TraceError("MainWindow: licence check failed: " + e);
                result = GalroTixLicense.CheckLicenseResults.NoLicenseApplicable;
            }

            bool isValid = result == GalroTixLicense.CheckLicenseResults.OK;
            Trace.WriteLine("MainWindow: Brainstorm licence " + (isValid ? "valid" : "not valid (" + result + "), running unlicensed"));
            Singleton<UserAuthentication>.Instance.IsLicenseValid = isValid;
            ViewModelManager.Instance.IsReadOnly = !isValid;
            return Task.FromResult(isValid);
        }

        public Task ShowExceptionAsync(string description, string title, Exception exception)
        {
            Trace.TraceError(title + ": " + description + ": " + exception);
            return this.UserNotifications.ShowExceptionAsync(description, title, exception);
        }

        private void OnMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            new InputFrameworkFacade().LoadPointerDeviceAndMouseDeviceDrivers(this);

            if (LibConfig.Instance.UseWallWindow && GalroTixLicense.Config.IsWallModeEnabled)
            {
                this.Fullscreen = true;
            }

            AppMenuContentManager.Instance.CreateAppMenu(this);
            PluginManager.Instance.LoadPlugins();

            // A document named on the command line (a file or a flow:// link) opens at start.
            if (Application.Current.Properties["StartupUri"] is Uri startupUri)
            {
                CommandHelper.ExecuteCommand(ViewModelManager.Instance.QuickOpen, new CommandParameterObject(null, startupUri.OriginalString));
            }
        }

        private void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            _remoteFlowAdapter?.Dispose();
            PluginManager.Instance.Dispose();
        }

        private void OnAppMenuButtonClick(object sender, RoutedEventArgs e)
        {
            bool show = this.uxAppMenuEntries.Visibility != Visibility.Visible;
            this.uxAppMenuEntries.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            if (!show)
            {
                this.AppMenuContent.CurrentSelectedItem = null;
            }
        }

        /// <summary>
        /// Moves the entries of the app menu down a step: top, centre, bottom, then top again.
        /// </summary>
        private void OnSwitchMenuAlignmentClick(object sender, RoutedEventArgs e)
        {
            this.MenuItemsVerticalAlignment = this.MenuItemsVerticalAlignment == VerticalAlignment.Top ? VerticalAlignment.Center
                : this.MenuItemsVerticalAlignment == VerticalAlignment.Center ? VerticalAlignment.Bottom
                : VerticalAlignment.Top;
        }

        private void OnAppMenuItemClick(object sender, RoutedEventArgs e)
        {
            this.AppMenuContent.Choose((AppMenuViewModel.AppMenuItem)((FrameworkElement)sender).DataContext);
        }

        private string AskForDocumentPassword()
        {
            return this.UserNotifications.AskForTextInput(CommonTx.RemoteDocument_Password_Message_Enter_the_document_password, string.Empty).Result;
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
