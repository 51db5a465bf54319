/*
 * Builds a touch context menu for a connection that offers dash style, line thickness, colour and
 * removal as entries of one multi-skid menu. The constructor creates one DelegateCommand per
 * action, each of which also reports telemetry. It builds the skid entries from XAML resources and
 * preselects the connection's current ids. Running a command turns the chosen item into an id and
 * raises the matching event, DashConnection, ThickenConnection or ColorConnection; removal raises
 * RemoveConnection and then closes the menu. ContextMenuCollapsing is raised whenever the menu
 * closes and, when TIMEOUT_ACTIVATED is set, after four seconds without a selection.
 */
namespace Pinboard.View.ContextMenu
{
    using System;
    using System.Windows;
    using System.Windows.Threading;

    using InputFramework.MultiUserControls.Controls;
    using InputFramework.MultiUserControls.Controls.Common;
    using InputFramework.MultiUserControls.Controls.ContextMenu;
    using InputFramework.MultiUserControls.Utilities;
    using InputFramework.WPFDevices;

    public partial class ConnectionHandle : IConnectionHandle
    {
        #region Static Fields
        /// <summary>
        /// Gates the inactivity timer. While this is false the timer is never created, so every use
        /// of _closeOnRestTimer must stay behind this check.
        /// </summary>
        readonly bool TIMEOUT_ACTIVATED = false;
        #endregion

        #region Fields

        private DelegateCommand _cmdRemove;

        private DelegateCommand _cmdColorChange;

        private DelegateCommand _cmdThicknessChange;

        private DelegateCommand _cmdDashedStyleChange;

        private readonly SkidMenuItem _styleSkid;

        private readonly SkidMenuItem _dashedSkid;

        /// <summary>
        /// Null unless TIMEOUT_ACTIVATED is set. Open and each style or colour selection restart
        /// it.
        /// </summary>
        private readonly DispatcherTimer _closeOnRestTimer;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Constructs a handle for a connection
        /// </summary>
        public ConnectionHandle(int colorId, int styleId, int dashStyleId)
        {
            this.InitializeComponent();

            // Lets XAML bindings on this control resolve against this instance.
            this.DataContext = this;

            if (TIMEOUT_ACTIVATED)
            {
                this._closeOnRestTimer = new DispatcherTimer();
                // After four seconds without a reset, the tick raises ContextMenuCollapsing.
                this._closeOnRestTimer.Interval = TimeSpan.FromSeconds(4);
                this._closeOnRestTimer.Tick += this.OnCloseOnRestTimerTick;
            }

            this.CmdRemove = new DelegateCommand(null);
            this.CmdRemove.CanExecuteTargets += this.OnCanExecuteRemoveCmd;
            this.CmdRemove.ExecuteTargets += this.OnExecuteRemoveCmd;
            this.CmdRemove.ExecuteTargets +=
                _ => { Telemetry.TelemetryHelper.Instance.TrackConnectionContextMenuEvent("Remove"); };

            this.CmdColorChange = new DelegateCommand(null);
            this.CmdColorChange.CanExecuteTargets += this.OnCanExecuteColorChangeCmd;
            this.CmdColorChange.ExecuteTargets += this.OnExecuteColorChangeCmd;
            this.CmdColorChange.ExecuteTargets += _ =>
                { Telemetry.TelemetryHelper.Instance.TrackConnectionContextMenuEvent("ColorChange"); };

            this.CmdThicknessChange = new DelegateCommand(null);
            this.CmdThicknessChange.CanExecuteTargets += this.OnCanExecuteThicknessChangeCmd;
            this.CmdThicknessChange.ExecuteTargets += this.OnExecuteThicknessChangeCmd;
            this.CmdThicknessChange.ExecuteTargets += _ =>
                { Telemetry.TelemetryHelper.Instance.TrackConnectionContextMenuEvent("ThicknessChange"); };

            this.CmdDashedStyleChange = new DelegateCommand(null);
            this.CmdDashedStyleChange.CanExecuteTargets += this.OnCanExecuteDashedStyleChangeCmd;
            this.CmdDashedStyleChange.ExecuteTargets += this.OnExecuteDashedStyleChangeCmd;
            this.CmdDashedStyleChange.ExecuteTargets += _ =>
                { Telemetry.TelemetryHelper.Instance.TrackConnectionContextMenuEvent("DashedStyleChange"); };

            // Entries are added in this order: dash style, thickness, colour, remove. The colour
            // entry is centred further down.
            this._dashedSkid = new SkidMenuItem(
                IconSet.LineDashed,
                "style",
                string.Empty,
                this.CmdDashedStyleChange,
                null,
                false);
            this._dashedSkid.SkidItemTemplate = (DataTemplate)this.FindResource("IconSkidDataTemplate");
            var dashedSkidData = ((Pinboard.Utilities.IconSkidItem[])this.FindResource("DashedSkidData"));
            this._dashedSkid.SkidItemsSource = dashedSkidData;
            // dashStyleId indexes the DashedSkidData resource array directly, so it must lie
            // within that array; an out-of-range id throws IndexOutOfRangeException.
            this._dashedSkid.InitialValue = dashedSkidData[dashStyleId];
            this.uxMultiSkidMenu.MultiSkidItemsSource.Add(this._dashedSkid);

            this._styleSkid = new SkidMenuItem(
                IconSet.LineMedium,
                "style",
                string.Empty,
                this.CmdThicknessChange,
                null,
                false);
            this._styleSkid.SkidItemTemplate = (DataTemplate)this.FindResource("IconSkidDataTemplate");
            var skidData = ((Pinboard.Utilities.IconSkidItem[])this.FindResource("LineStrengthSkidData"));
            this._styleSkid.SkidItemsSource = skidData;
            // styleId likewise indexes LineStrengthSkidData and must be within its bounds.
            this._styleSkid.InitialValue = skidData[styleId];
            this.uxMultiSkidMenu.MultiSkidItemsSource.Add(this._styleSkid);

            var skid = new SkidMenuItem(
                IconSet.DrawingOptions,
                "palette",
                string.Empty,
                this.CmdColorChange,
                null,
                false);
            skid.SkidItemTemplate = (DataTemplate)this.FindResource("ColorSkidDataTemplate");
            var skidDataColorStrings = ((string[])this.FindResource("SkidDataColorStrings"));
            skid.SkidItemsSource = skidDataColorStrings;
            // The colour items are strings, so the initial value is the id in string form; for
            // example, colorId 3 selects the entry "3" if the resource holds one.
            skid.InitialValue = colorId.ToString();
            this.uxMultiSkidMenu.MultiSkidItemsSource.Add(skid);

            // Removal is a plain menu item without a skid, bound to CmdRemove.
            var removeSkid = new GenericMenuItem(IconSet.Delete, "dummy", "Dummy Entry", this.CmdRemove, null);
            this.uxMultiSkidMenu.MultiSkidItemsSource.Add(removeSkid);

            // Centres the colour entry in the multi-skid menu.
            this.uxMultiSkidMenu.CenteredItem = skid;
            this.uxMultiSkidMenu.MultiSkidMainButtonIcon = IconSet.DrawingOptions;

            // The menu opens on load, and the touch handlers mark events handled, as explained at
            // SetToHandled.
            this.Loaded += this.OnConnectionHandleLoaded;
            this.TouchDown += this.SetToHandled;
            this.TouchUp += this.SetToHandled;
            this.TouchMove += this.SetToHandled;
        }

        #endregion

        #region Events
        public delegate void ColorConnectionEvent(object sender, ChangeColorEventArgs e);

        public delegate void ContextMenuCollapsingEvent(object sender, EventArgs e);

        public delegate void DashConnectionEvent(object sender, ChangeDashEventArgs e);

        public delegate void RemoveConnectionEvent(object sender, DeviceEventArgs e);

        public delegate void ThickenConnectionEvent(object sender, ChangeStyleEventArgs e);

        public event RemoveConnectionEvent RemoveConnection;

        public event ColorConnectionEvent ColorConnection;

        public event ThickenConnectionEvent ThickenConnection;

        public event DashConnectionEvent DashConnection;

        public event ContextMenuCollapsingEvent ContextMenuCollapsing;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Command for removing the connection
        /// </summary>
        public DelegateCommand CmdRemove
        {
            get => this._cmdRemove;
            set => this._cmdRemove = value;
        }

        /// <summary>
        ///     Command for changing the color
        /// </summary>
        public DelegateCommand CmdColorChange
        {
            get => this._cmdColorChange;
            set => this._cmdColorChange = value;
        }

        /// <summary>
        ///     Command for changing the thickness
        /// </summary>
        public DelegateCommand CmdThicknessChange
        {
            get => this._cmdThicknessChange;
            set => this._cmdThicknessChange = value;
        }

        /// <summary>
        ///     Command for changing the dashed style
        /// </summary>
        public DelegateCommand CmdDashedStyleChange
        {
            get => this._cmdDashedStyleChange;
            set => this._cmdDashedStyleChange = value;
        }

        #endregion

        #region Public Methods and Operators

        public void Open()
        {
            this.uxMultiSkidMenu.Open(null);

            // Starts the inactivity countdown. While TIMEOUT_ACTIVATED is false, this does
            // nothing.
            this.ResetRestTimer();
        }

        public void Close()
        {
            // Closing raises ContextMenuCollapsing so the owner can dismiss the handle, then stops
            // any pending timeout.
            this.uxMultiSkidMenu.Close();
            this.RaiseContextMenuCollapsingEvent();
            if (TIMEOUT_ACTIVATED)
            {
                this._closeOnRestTimer.Stop();
            }
        }

        #endregion

        #region Methods

        private void ResetRestTimer()
        {
            if (TIMEOUT_ACTIVATED)
            {
                // Stop followed by Start restarts the full four-second interval rather than
                // continuing the current one.
                this._closeOnRestTimer.Stop();
                this._closeOnRestTimer.Start();
            }
        }

        private void OnConnectionHandleLoaded(object sender, RoutedEventArgs e)
        {
            this.Open();
        }

        private void OnCloseOnRestTimerTick(object sender, EventArgs e)
        {
            // Stops the timer so the tick fires only once, then asks the owner to collapse the
            // menu. The menu itself is not closed here.
            this._closeOnRestTimer.Stop();
            this.RaiseContextMenuCollapsingEvent();
        }

        // Never bubble a touch event on this UserControl
        // Prevents ExecuteGestureAction or double application of a CL on connection
        private void SetToHandled(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private bool OnCanExecuteRemoveCmd(object arg)
        {
            return true;
        }

        private void OnExecuteRemoveCmd(CommandParameterObject obj)
        {
            // The device cast expects a touch-point device; any other device type throws
            // InvalidCastException. The event is raised before Close, so listeners see the removal
            // before ContextMenuCollapsing.
            this.RaiseRemoveSelectionEvent((WPFTouchPointDevice)obj.Device);
            this.Close();
        }

        private bool OnCanExecuteColorChangeCmd(object arg)
        {
            return true;
        }

        private void OnExecuteColorChangeCmd(CommandParameterObject obj)
        {
            // The colour parameter arrives as text, and int.Parse throws FormatException for a
            // non-numeric value, so the event is raised only for numeric ids. Unlike removal, the
            // menu stays open and the countdown restarts.
            var colorId = int.Parse(obj.Parameter);
            this.RaiseColorSelectionEvent(colorId);
            this.ResetRestTimer();
        }

        private bool OnCanExecuteThicknessChangeCmd(object arg)
        {
            return true;
        }

        private void OnExecuteThicknessChangeCmd(CommandParameterObject obj)
        {
            // A parameter that is not an IconSkidItem raises nothing, but the countdown still
            // restarts. The item's Value must be a boxed int, or the unboxing cast throws.
            var iconSkidItem = obj.ParameterObject as Pinboard.Utilities.IconSkidItem;
            if (iconSkidItem != null)
            {
                this.RaiseThickenSelectionEvent((int)iconSkidItem.Value);
            }

            this.ResetRestTimer();
        }

        private bool OnCanExecuteDashedStyleChangeCmd(object arg)
        {
            return true;
        }

        private void OnExecuteDashedStyleChangeCmd(CommandParameterObject obj)
        {
            // Handled the same way as thickness: the item's boxed int Value becomes the
            // DashStyleId.
            var iconSkidItem = obj.ParameterObject as Pinboard.Utilities.IconSkidItem;
            if (iconSkidItem != null)
            {
                this.RaiseDashSelectionEvent((int)iconSkidItem.Value);
            }

            this.ResetRestTimer();
        }

        private void RaiseRemoveSelectionEvent(WPFTouchPointDevice device)
        {
            // The DeviceEventArgs carries the touch device that triggered the removal.
            this.RemoveConnection?.Invoke(this, new DeviceEventArgs(device));
        }

        private void RaiseColorSelectionEvent(int colorId)
        {
            this.ColorConnection?.Invoke(this, new ChangeColorEventArgs { ColorId = colorId });
        }

        private void RaiseThickenSelectionEvent(int styleId)
        {
            this.ThickenConnection?.Invoke(this, new ChangeStyleEventArgs { StyleId = styleId });
        }

        private void RaiseDashSelectionEvent(int dashStyleId)
        {
            this.DashConnection?.Invoke(this, new ChangeDashEventArgs { DashStyleId = dashStyleId });
        }

        private void RaiseContextMenuCollapsingEvent()
        {
            // Raised from Close and from the timer tick. With no subscribers, this does nothing.
            this.ContextMenuCollapsing?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
