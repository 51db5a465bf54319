using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using InputFramework;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Controls.AppMenu;
using InputFramework.MultiUserControls.Ink;
using InputFramework.MultiUserControls.Utilities;
using Microsoft.Surface.Presentation;
using Paper.AppMenu;
using Paper.DataAccess.DataAcessSerialization;
using Paper.Properties;
using Paper.Resources.i18n;
using Paper.Utilities;
using Paper.View;
using Paper.ViewModel;
using PenStateLibrary;
using PenStateLibrary.ViewModel;
using StrokeServiceProxyLib;

namespace Paper
{
    /// <summary>
    /// Paper's window: the page overview, group overview, temporary group, single page,
    /// temporary single page and filter panels, switched by NavigationHelper; the quick access
    /// bar; the live pen feed from the stroke service into the document; pen state and its
    /// notifications.
    /// </summary>
    public partial class MainWindow : FrameworkWindow
    {
        private StrokeServiceProxy _strokeServiceProxy;
        private PenStateManager _penStateManager;
        private StateViewModel _penStateViewModel;

        public MainWindow()
        {
            InitializeComponent();

            var document = new DocumentViewModel(Settings.Default.SaveLoadFolderPath, "Paper", ".zip");
            // Without a licence the document is read-only: pen strokes are not taken into it, and
            // the ink input (mouse, touch, stylus) is switched off.
            document.IsReadOnly = !App.Instance.IsLicenseValid;
            SessionViewModel = new SessionViewModel(document);

            UserNotifications = new UserNotifications(this, uxApplicationGrid);
            QuickAccessBarContent = new QuickAccessBarViewModel();
            uxQuickAccessBar.DataContext = QuickAccessBarContent;
            InkInputManager = new InkInputManager(this) { IsEnabled = !document.IsReadOnly };

            uxPageOverviewPanel.DocumentViewModel = document;
            uxFilterPanel.DataContext = document;
            uxWasteBin.ItemsSource = document.WasteBin;
            uxTempGroupOverviewPanel.ViewModel = document.TempGroupViewModel;

            foreach (UserControl panel in new UserControl[] { uxPageOverviewPanel, uxGroupOverviewPanel, uxTempGroupOverviewPanel, uxSinglePagePanel, uxTempSinglePagePanel, uxFilterPanel })
            {
                PreparePanelStates(panel);
            }

            NavigationHelper = new NavigationHelper(this);
            AppMenuContentManager.Instance.CreateAppMenu(this);
            StartAutoSave();
        }

        public NavigationHelper NavigationHelper { get; private set; }

        public SessionViewModel SessionViewModel { get; private set; }

        public InkInputManager InkInputManager { get; private set; }

        public QuickAccessBarViewModel QuickAccessBarContent { get; private set; }

        public UserNotifications UserNotifications { get; private set; }

        /// <summary>
        /// The pages the current view shows (null on the overviews): the page actions of the quick
        /// access bar work on them.
        /// </summary>
        public List<PageViewModel> ContextPages { get; private set; }

        public void UpdateContextMenuEntries(List<PageViewModel> pages)
        {
            ContextPages = pages;
            AppMenuContentManager.Instance.CurrentAppMenu?.UpdatePageCommands();
        }

        /// <summary>
        /// Sizes a border that holds a page for rendering: the page's size as it is turned, laid
        /// out so that it can be rendered without being shown.
        /// </summary>
        public static void ResizeBorderFromPage(ref Border border, PageViewModel page)
        {
            border.Width = page.GetAlignedWidth();
            border.Height = page.GetAlignedHeight();
            border.Measure(new Size(border.Width, border.Height));
            border.Arrange(new Rect(0, 0, border.Width, border.Height));
            border.UpdateLayout();
        }

        /// <summary>
        /// NavigationHelper switches the panels with VisualStateManager.GoToElementState on the panel
        /// itself, which reads the state groups of that element; the panels declare their
        /// VisibilityState group on their content root, so it is moved onto the panel. A panel takes
        /// input only while it is in its Visible state.
        /// </summary>
        private static void PreparePanelStates(UserControl panel)
        {
            var panelGroups = VisualStateManager.GetVisualStateGroups(panel);
            var content = panel.Content as FrameworkElement;
            if (panelGroups.Count == 0 && content != null)
            {
                var contentGroups = VisualStateManager.GetVisualStateGroups(content);
                foreach (VisualStateGroup group in contentGroups.Cast<VisualStateGroup>().ToList())
                {
                    contentGroups.Remove(group);
                    panelGroups.Add(group);
                }
            }

            foreach (VisualStateGroup group in panelGroups.Cast<VisualStateGroup>().Where(g => g.Name == "VisibilityState"))
            {
                group.CurrentStateChanged += (s, e) => panel.IsHitTestVisible = e.NewState.Name == "Visible";
            }
        }

        /// <summary>
        /// Crash recovery: the open document is written to the recovery file.
        /// </summary>
        internal void SaveRecoveryFile(Stream stream)
        {
            SessionViewModel.DocumentViewModel.Save(stream);
        }

        /// <summary>
        /// Crash recovery: the document of the recovery file is opened.
        /// </summary>
        internal void LoadRecoveryFile(Stream stream)
        {
            SessionViewModel.DocumentViewModel.ChangeModel(new DocumentSerializationDao().LoadDocumentFromStream(stream));
        }

        private async void OnMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            // Pointer devices and the mouse feed the ink input manager and the tap preprocessors.
            new InputFrameworkFacade().LoadPointerDeviceAndMouseDeviceDrivers(this);

            NavigationHelper.NavigateToPageOverviewPanel(false);

            if (!App.Instance.IsLicenseValid)
            {
                UserNotifications.ShowWarningAsync(Tx.App_Unlicensed_Message, Title).Forget();
            }

            // The pens: strokes and pen state come from the stroke service.
            _strokeServiceProxy = new StrokeServiceProxy("Paper", App.StrokeServiceUri);
            SessionViewModel.DocumentViewModel.ConnectStrokeService(_strokeServiceProxy);

            _penStateViewModel = new StateViewModel();
            _penStateManager = new PenStateManager();
            await _penStateManager.Initialize(_strokeServiceProxy, _penStateViewModel, OnPenNotification);
            _penStateViewModel.OnBatteryWarning += pen => OnPenNotification(new PenNotificationViewModel { Name = pen.PenName, Serial = pen.PenSerial, IsBatteryNotification = true, BatteryLevel = pen.PenRemainingBatteryCapacity + "%", Message = "Battery low" });
            _penStateViewModel.OnBatteryCritical += pen => OnPenNotification(new PenNotificationViewModel { Name = pen.PenName, Serial = pen.PenSerial, IsBatteryNotification = true, BatteryLevel = pen.PenRemainingBatteryCapacity + "%", Message = "Battery critical" });
            _penStateViewModel.OnPenDecodingErrorOccured += (pen, type) => OnPenNotification(new PenNotificationViewModel { Name = pen.PenName, Serial = pen.PenSerial, IsDecodeNotification = true, Message = "The pen cannot read the paper: " + type });

            // The pen state control opens the pen pairing window.
            uxPenStateHost.Content = new PenStateControl(_penStateViewModel);

            try
            {
                _strokeServiceProxy.Subscribe();
            }
            catch (Exception ex)
            {
                Trace.TraceError("MainWindow: subscribing to the stroke service failed: " + ex);
            }
        }

        /// <summary>
        /// A page pressed in the waste bin is dragged; dropped on the filter panel it is restored
        /// (FilterPanel.OnDropTargetDrop).
        /// </summary>
        private void OnWasteBinPageMouseDown(object sender, MouseButtonEventArgs e)
        {
            var item = e.OriginalSource as FrameworkElement;
            var page = item?.DataContext as PageViewModel;
            if (page == null)
            {
                return;
            }

            SurfaceDragDrop.BeginDragDrop(uxWasteBin, item, item, page, new List<InputDevice> { e.MouseDevice }, DragDropEffects.Move);
            e.Handled = true;
        }

        private void OnPenNotification(PenNotificationViewModel notification)
        {
            if (Settings.Default.ShowPaperErrorNotifications)
            {
                uxPenStateNotifications.AddNotification(notification);
            }
        }

        private void OnMainWindowClosed(object sender, EventArgs e)
        {
            StopAutoSave();
            if (_strokeServiceProxy != null)
            {
                SessionViewModel.DocumentViewModel.DisconnectStrokeService(_strokeServiceProxy);
                try
                {
                    _strokeServiceProxy.Unsubscribe();
                }
                catch (Exception ex)
                {
                    Trace.TraceError("MainWindow: unsubscribing from the stroke service failed: " + ex);
                }

                _strokeServiceProxy.Dispose();
            }

            _penStateManager?.Dispose();
        }
    }
}
