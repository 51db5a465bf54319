namespace Pinboard.View.ContextMenu
{
    using System.Windows;
    using System.Windows.Controls;
    using InputFramework.MultiUserControls.Utilities;
    using InputFramework.WPFDevices;
    using Telemetry;

    /// <summary>
    /// Provides methods for handling the context menu items.
    /// </summary>
    public class ContextMenuHandle : UserControl
    {
        /// <summary>
        /// Represents the method that handles the Group menu item being pressed.
        /// </summary>
        /// <param name="sender">Event origin.</param>
        /// <param name="e">Event data containing object.</param>
        public delegate void GroupSelectionEvent(object sender, DeviceEventArgs e);

        /// <summary>
        /// Represents the method that handles the Duplicate menu item being pressed.
        /// </summary>
        /// <param name="sender">Event origin.</param>
        /// <param name="e">Event data containing object.</param>
        public delegate void DuplicateSelectionEvent(object sender, DeviceEventArgs e);

        /// <summary>
        /// Represents the method that handles the Remove menu item being pressed.
        /// </summary>
        /// <param name="sender">Event origin.</param>
        /// <param name="e">Event data containing object.</param>
        public delegate void RemoveSelectionEvent(object sender, DeviceEventArgs e);

        /// <summary>
        /// Represents the method that handles a color being selected in the context menu.
        /// </summary>
        /// <param name="sender">Event origin.</param>
        /// <param name="e">Event data containing object.</param>
        public delegate void ColorSelectionEvent(object sender, ChangeColorEventArgs e);

        /// <summary>
        /// Represents the method that handles the Cut menu item being pressed.
        /// </summary>
        /// <param name="sender">Event origin.</param>
        /// <param name="e">Event data containing object.</param>
        public delegate void CutSelectionEvent(object sender, DeviceEventArgs e);

        /// <summary>
        /// Represents the method that handles the Copy menu item being pressed.
        /// </summary>
        /// <param name="sender">Event origin.</param>
        /// <param name="e">Event data containing object.</param>
        public delegate void CopySelectionEvent(object sender, DeviceEventArgs e);

        /// <summary>
        /// Represents the method that handles the Export menu item being pressed.
        /// </summary>
        /// <param name="sender">Event origin.</param>
        /// <param name="e">Event data containing object.</param>
        public delegate void ExportSelectionEvent(object sender, DeviceEventArgs e);

        /// <summary>
        /// Represents the method that handles the Make Mindmap menu item being pressed.
        /// </summary>
        /// <param name="sender">Event origin.</param>
        /// <param name="e">Event data containing object.</param>
        public delegate void MakeMindmapSelectionEvent(object sender, DeviceEventArgs e);

        /// <summary>
        /// Represents the method that handles the Make Landmark menu item being pressed.
        /// </summary>
        /// <param name="sender">Event origin.</param>
        /// <param name="e">Event data containing object.</param>
        public delegate void MakeLandmarkSelectionEvent(object sender, DeviceEventArgs e);

        /// <summary>
        /// Represents the method that handles the Make Normal menu item being pressed.
        /// </summary>
        /// <param name="sender">Event origin.</param>
        /// <param name="e">Event data containing object.</param>
        public delegate void MakeNormalSelectionEvent(object sender, DeviceEventArgs e);

        /// <summary>
        /// Occurs when the Group menu item is pressed.
        /// </summary>
        public event GroupSelectionEvent GroupSelection;

        /// <summary>
        /// Occurs when the Duplicate menu item is pressed.
        /// </summary>
        public event DuplicateSelectionEvent DuplicateSelection;

        /// <summary>
        /// Occurs when the Remove menu item is pressed.
        /// </summary>
        public event RemoveSelectionEvent RemoveSelection;

        /// <summary>
        /// Occurs when a color is selected in the context menu.
        /// </summary>
        public event ColorSelectionEvent ColorSelection;

        /// <summary>
        /// Occurs when the Cut menu item is pressed.
        /// </summary>
        public event CutSelectionEvent CutSelection;

        /// <summary>
        /// Occurs when the Copy menu item is pressed.
        /// </summary>
        public event CopySelectionEvent CopySelection;

        /// <summary>
        /// Occurs when the Export menu item is pressed.
        /// </summary>
        public event ExportSelectionEvent ExportSelection;

        /// <summary>
        /// Occurs when the Make Mindmap menu item is pressed.
        /// </summary>
        public event MakeMindmapSelectionEvent MakeMindmapSelection;

        /// <summary>
        /// Occurs when the Make Landmark menu item is pressed.
        /// </summary>
        public event MakeLandmarkSelectionEvent MakeLandmarkSelection;

        /// <summary>
        /// Occurs when the Make Normal menu item is pressed.
        /// </summary>
        public event MakeNormalSelectionEvent MakeNormalSelection;

        /// <summary>
        /// Gets or sets a delegate command for the duplicate operation.
        /// </summary>
        /// <value>The delegate command for the duplicate operation.</value>
        public DelegateCommand CmdDuplicate { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the copy operation.
        /// </summary>
        /// <value>The delegate command for the copy operation.</value>
        public DelegateCommand CmdCopy { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the cut operation.
        /// </summary>
        /// <value>The delegate command for the cut operation.</value>
        public DelegateCommand CmdCut { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the remove operation.
        /// </summary>
        /// <value>The delegate command for the remove operation.</value>
        public DelegateCommand CmdRemove { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the color change operation.
        /// </summary>
        /// <value>The delegate command for the color change operation.</value>
        public DelegateCommand CmdColorChange { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the group operation.
        /// </summary>
        /// <value>The delegate command for the group operation.</value>
        public DelegateCommand CmdGroup { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the remove from group operation.
        /// </summary>
        /// <value>The delegate command for the remove from group operation.</value>
        public DelegateCommand CmdRemoveFromGroup { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the edit operation.
        /// </summary>
        /// <value>The delegate command for the edit operation.</value>
        public DelegateCommand CmdEdit { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the export operation.
        /// </summary>
        /// <value>The delegate command for the export operation.</value>
        public DelegateCommand CmdExport { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the print operation.
        /// </summary>
        /// <value>The delegate command for the print operation.</value>
        public DelegateCommand CmdPrint { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for stopping live update.
        /// </summary>
        /// <value>The delegate command for stopping live update.</value>
        public DelegateCommand CmdStopLiveUpdate { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the make mindmap operation.
        /// </summary>
        /// <value>The delegate command for the make mindmap operation.</value>
        public DelegateCommand CmdMakeMindmap { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the make normal operation.
        /// </summary>
        /// <value>The delegate command for the make normal operation.</value>
        public DelegateCommand CmdMakeNormal { get; set; }

        /// <summary>
        /// Gets or sets a delegate command for the make landmark operation.
        /// </summary>
        /// <value>The delegate command for the make landmark operation.</value>
        public DelegateCommand CmdMakeLandmark { get; set; }

        /// <summary>
        /// Gets a delegate command for the convert-to-text operation.
        /// </summary>
        /// <value>The delegate command for the convert-to-text operation.</value>
        public DelegateCommand CmdToText { get; } = new DelegateCommand();

        /// <summary>
        /// Gets a delegate command for the convert-to-background operation.
        /// </summary>
        /// <value>The delegate command for the convert-to-background operation.</value>
        public DelegateCommand CmdToBackground { get; } = new DelegateCommand();

        /// <summary>
        /// Gets a delegate command for the edit-link operation.
        /// </summary>
        /// <value>The delegate command for the edit-link operation.</value>
        public DelegateCommand CmdEditLink { get; } = new DelegateCommand();

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextMenuHandle"/> class.
        /// </summary>
        public ContextMenuHandle()
        {
            // Every CanExecute handler subscribed in this constructor returns true, so these
            // commands are always enabled. Each execute handler is subscribed before its telemetry
            // lambda. The settable command properties can be replaced after construction, and a
            // replacement loses all of this wiring: it neither raises the event nor reports the
            // use.
            this.CmdDuplicate = new DelegateCommand();
            this.CmdDuplicate.CanExecuteTargets += this.OnCanExecuteDuplicateCmd;
            this.CmdDuplicate.ExecuteTargets += this.OnExecuteDuplicateCmd;
            // Each execution reports a fixed label string through the telemetry singleton.
            // Renaming a property leaves the reported name unchanged, while editing a label
            // changes what is recorded from then on.
            this.CmdDuplicate.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("Duplicate");

            this.CmdCopy = new DelegateCommand();
            this.CmdCopy.CanExecuteTargets += this.OnCanExecuteCopyCmd;
            this.CmdCopy.ExecuteTargets += this.OnExecuteCopyCmd;
            this.CmdCopy.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("Copy");

            this.CmdCut = new DelegateCommand();
            this.CmdCut.CanExecuteTargets += this.OnCanExecuteCutCmd;
            this.CmdCut.ExecuteTargets += this.OnExecuteCutCmd;
            this.CmdCut.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("Cut");

            this.CmdRemove = new DelegateCommand();
            this.CmdRemove.CanExecuteTargets += this.OnCanExecuteRemoveCmd;
            this.CmdRemove.ExecuteTargets += this.OnExecuteRemoveCmd;
            this.CmdRemove.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("Remove");

            this.CmdColorChange = new DelegateCommand();
            this.CmdColorChange.CanExecuteTargets += this.OnCanExecuteColorChangeCmd;
            this.CmdColorChange.ExecuteTargets += this.OnExecuteColorChangeCmd;
            // The label is always "ColorChange", whichever color was picked. The color id itself
            // is not sent to telemetry.
            this.CmdColorChange.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("ColorChange");

            this.CmdGroup = new DelegateCommand();
            this.CmdGroup.CanExecuteTargets += this.OnCanExecuteGroupCmd;
            this.CmdGroup.ExecuteTargets += this.OnExecuteGroupCmd;
            this.CmdGroup.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("Group");

            this.CmdExport = new DelegateCommand();
            this.CmdExport.CanExecuteTargets += this.OnCanExecuteExportCmd;
            this.CmdExport.ExecuteTargets += this.OnExecuteExportCmd;
            this.CmdExport.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("Export");

            // Edit, StopLiveUpdate, Print and RemoveFromGroup get no CanExecute handler and raise
            // no event here. Only the telemetry lambda is attached, so any action beyond reporting
            // must be subscribed to ExecuteTargets by the code that holds the command.
            this.CmdEdit = new DelegateCommand();
            this.CmdEdit.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("Edit");

            this.CmdStopLiveUpdate = new DelegateCommand();
            this.CmdStopLiveUpdate.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("StopLiveUpdate");

            this.CmdPrint = new DelegateCommand();
            this.CmdPrint.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("Print");

            this.CmdRemoveFromGroup = new DelegateCommand();
            this.CmdRemoveFromGroup.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("RemoveFromGroup");

            // These three are get-only and created by property initializers, which run before this
            // constructor body. They are therefore non-null here and cannot be swapped for other
            // instances. Like the four above, they carry only telemetry.
            CmdToText.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("ConvertToText");
            CmdToBackground.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("ToBackground");
            CmdEditLink.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("EditLink");

            this.CmdMakeMindmap = new DelegateCommand();
            this.CmdMakeMindmap.CanExecuteTargets += this.OnCanExecuteMakeMindmapCmd;
            this.CmdMakeMindmap.ExecuteTargets += this.OnExecuteMakeMindmapCmd;
            // The label is "MakeMindMap", with a capital second M, which differs from the spelling
            // of the property and event names.
            this.CmdMakeMindmap.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("MakeMindMap");

            this.CmdMakeLandmark = new DelegateCommand();
            this.CmdMakeLandmark.CanExecuteTargets += this.OnCanExecuteMakeLandmarkCmd;
            this.CmdMakeLandmark.ExecuteTargets += this.OnExecuteMakeLandmarkCmd;
            // The label recorded for this command is "MakeFlag", not "MakeLandmark". Changing it
            // makes later uses appear under a different name than earlier ones.
            this.CmdMakeLandmark.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("MakeFlag");

            this.CmdMakeNormal = new DelegateCommand();
            this.CmdMakeNormal.CanExecuteTargets += this.OnCanExecuteMakeNormalCmd;
            this.CmdMakeNormal.ExecuteTargets += this.OnExecuteMakeNormalCmd;
            this.CmdMakeNormal.ExecuteTargets += (_) => TelemetryHelper.Instance.TrackContextMenuEvent("MakeNormal");
        }

        /// <summary>
        /// Determines whether a command can be executed.
        /// </summary>
        /// <param name="arg">The object to evaluate if the command can be executed or not.</param>
        /// <returns>Returns true or false depending on whether the execute command can be executed.</returns>
        private bool OnCanExecuteDuplicateCmd(object arg)
        {
            // This always returns true, so the Duplicate item can never be disabled. The handler
            // is private, so a subclass cannot change that, unlike Group and the three Make
            // commands.
            return true;
        }

        /// <summary>
        /// When the command is executed its associated event will be triggered.
        /// </summary>
        /// <param name="commandParameterObject">The object that caused the execute command to be triggered.</param>
        private void OnExecuteDuplicateCmd(CommandParameterObject commandParameterObject)
        {
            // Device must be a WPFTouchPointDevice, because the explicit cast throws
            // InvalidCastException for any other type. A null command parameter object throws
            // NullReferenceException before any event is raised.
            var device = (WPFTouchPointDevice)commandParameterObject.Device;
            this.RaiseDuplicateSelectionEvent(device);
        }

        /// <summary>
        /// Determines whether a command can be executed.
        /// </summary>
        /// <param name="arg">The object to evaluate the can execute command for.</param>
        /// <returns>Returns true or false depending on whether the execute command can be executed.</returns>
        private bool OnCanExecuteCopyCmd(object arg)
        {
            return true;
        }

        /// <summary>
        /// When the command is executed its associated event will be triggered.
        /// </summary>
        /// <param name="commandParameterObject">The object that caused the execute command to be triggered.</param>
        private void OnExecuteCopyCmd(CommandParameterObject commandParameterObject)
        {
            // The same device cast rule applies as for Duplicate. A wrong device type means
            // CopySelection is not raised.
            var device = (WPFTouchPointDevice)commandParameterObject.Device;
            this.RaiseCopySelectionEvent(device);
        }

        /// <summary>
        /// Determines whether a command can be executed.
        /// </summary>
        /// <param name="arg">The object to evaluate the can execute command for.</param>
        /// <returns>Returns true or false depending on whether the execute command can be executed.</returns>
        private bool OnCanExecuteCutCmd(object arg)
        {
            return true;
        }

        /// <summary>
        /// When the command is executed its associated event will be triggered.
        /// </summary>
        /// <param name="commandParameterObject">The object that caused the execute command to be triggered.</param>
        private void OnExecuteCutCmd(CommandParameterObject commandParameterObject)
        {
            // The same device cast rule applies as for Duplicate. A wrong device type means
            // CutSelection is not raised.
            var device = (WPFTouchPointDevice)commandParameterObject.Device;
            this.RaiseCutSelectionEvent(device);
        }

        /// <summary>
        /// Determines whether a command can be executed.
        /// </summary>
        /// <param name="arg">The object to evaluate the can execute command for.</param>
        /// <returns>Returns true or false depending on whether the execute command can be executed.</returns>
        private bool OnCanExecuteRemoveCmd(object arg)
        {
            return true;
        }

        /// <summary>
        /// When the command is executed its associated event will be triggered.
        /// </summary>
        /// <param name="commandParameterObject">The object that caused the execute command to be triggered.</param>
        private void OnExecuteRemoveCmd(CommandParameterObject commandParameterObject)
        {
            // The same device cast rule applies as for Duplicate. A wrong device type means
            // RemoveSelection is not raised.
            var device = (WPFTouchPointDevice)commandParameterObject.Device;
            this.RaiseRemoveSelectionEvent(device);
        }

        /// <summary>
        /// Determines whether a command can be executed.
        /// </summary>
        /// <param name="arg">The object to evaluate the can execute command for.</param>
        /// <returns>Returns true or false depending on whether the execute command can be executed.</returns>
        private bool OnCanExecuteColorChangeCmd(object arg)
        {
            return true;
        }

        /// <summary>
        /// When the command is executed its associated event will be triggered.
        /// </summary>
        /// <param name="commandParameterObject">The object that caused the execute command to be triggered.</param>
        private void OnExecuteColorChangeCmd(CommandParameterObject commandParameterObject)
        {
            // Parameter is parsed as an Int32 with the current culture. For example, "3" gives
            // colorId 3, and leading or trailing whitespace and a sign are accepted. A null string
            // throws ArgumentNullException, non-numeric text throws FormatException, and a number
            // outside the Int32 range throws OverflowException. In each of these cases no color
            // event is raised. The id is passed on unchecked, so negative or unknown ids reach
            // subscribers as they are.
            var colorId = int.Parse(commandParameterObject.Parameter);
            // Unlike the other commands, this one never reads Device. ColorSelection subscribers
            // receive only the color id and cannot tell which touch device chose it.
            this.RaiseColorSelectionEvent(colorId);
        }

        /// <summary>
        /// Determines whether a command can be executed.
        /// </summary>
        /// <param name="arg">The object to evaluate the can execute command for.</param>
        /// <returns>Returns true or false depending on whether the execute command can be executed.</returns>
        protected virtual bool OnCanExecuteGroupCmd(object arg)
        {
            // This is protected virtual, so a subclass can disable Group by overriding it. The
            // base class always allows it.
            return true;
        }

        /// <summary>
        /// When the command is executed its associated event will be triggered.
        /// </summary>
        /// <param name="commandParameterObject">The object that caused the execute command to be triggered.</param>
        private void OnExecuteGroupCmd(CommandParameterObject commandParameterObject)
        {
            // The same device cast rule applies as for Duplicate. A wrong device type means
            // GroupSelection is not raised.
            var device = (WPFTouchPointDevice)commandParameterObject.Device;
            this.RaiseGroupSelectionEvent(device);
        }

        /// <summary>
        /// Determines whether the command can be executed.
        /// </summary>
        /// <param name="arg">The object to evaluate the can execute command for.</param>
        /// <returns>
        /// Returns true or false depending on whether the execute command can be executed.
        /// </returns>
        private bool OnCanExecuteExportCmd(object arg)
        {
            return true;
        }

        /// <summary>
        /// When the command is executed its associated event will be triggered.
        /// </summary>
        /// <param name="commandParameterObject">The object that caused the execute command to be triggered.</param>
        private void OnExecuteExportCmd(CommandParameterObject commandParameterObject)
        {
            // The same device cast rule applies as for Duplicate. A wrong device type means
            // ExportSelection is not raised.
            var device = (WPFTouchPointDevice)commandParameterObject.Device;
            this.RaiseExportSelectionEvent(device);
        }

        /// <summary>
        /// Determines whether the command can be executed.
        /// </summary>
        /// <param name="arg">The object to evaluate the can execute command for.</param>
        /// <returns>
        /// Returns true or false depending on whether the execute command can be executed.
        /// </returns>
        protected virtual bool OnCanExecuteMakeMindmapCmd(object arg)
        {
            // This is overridable like Group, so each of the three Make commands can be disabled
            // separately in a subclass. The base class always returns true.
            return true;
        }

        /// <summary>
        /// Raises the make mindmap event for the device that triggered the command.
        /// </summary>
        /// <param name="commandParameterObject">The object that caused the make mindmap command to be triggered.</param>
        private void OnExecuteMakeMindmapCmd(CommandParameterObject commandParameterObject)
        {
            // The same device cast rule applies as for Duplicate.
            var device = (WPFTouchPointDevice)commandParameterObject.Device;
            // The event is raised inline rather than through a Raise helper. Subscribers see the
            // same sender and argument type as with the helpers below.
            this.MakeMindmapSelection?.Invoke(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// Determines whether the command can be executed.
        /// </summary>
        /// <param name="arg">The object to evaluate the can execute command for.</param>
        /// <returns>
        /// Returns true or false depending on whether the execute command can be executed.
        /// </returns>
        protected virtual bool OnCanExecuteMakeLandmarkCmd(object arg)
        {
            return true;
        }

        /// <summary>
        /// Raises the make landmark event for the device that triggered the command.
        /// </summary>
        /// <param name="commandParameterObject">The object that caused the make landmark command to be triggered.</param>
        private void OnExecuteMakeLandmarkCmd(CommandParameterObject commandParameterObject)
        {
            // The same device cast rule applies as for Duplicate.
            var device = (WPFTouchPointDevice)commandParameterObject.Device;
            this.MakeLandmarkSelection?.Invoke(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// Determines whether the command can be executed.
        /// </summary>
        /// <param name="arg">The object to evaluate the can execute command for.</param>
        /// <returns>
        /// Returns true or false depending on whether the execute command can be executed.
        /// </returns>
        protected virtual bool OnCanExecuteMakeNormalCmd(object arg)
        {
            return true;
        }

        /// <summary>
        /// Raises the make normal event for the device that triggered the command.
        /// </summary>
        /// <param name="commandParameterObject">The object that caused the make normal command to be triggered.</param>
        private void OnExecuteMakeNormalCmd(CommandParameterObject commandParameterObject)
        {
            // The same device cast rule applies as for Duplicate.
            var device = (WPFTouchPointDevice)commandParameterObject.Device;
            this.MakeNormalSelection?.Invoke(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// Triggers the event handler for the group event handler function.
        /// </summary>
        /// <param name="device">Device object containing selected pinboardobject.</param>
        private void RaiseGroupSelectionEvent(WPFTouchPointDevice device)
        {
            // The null-conditional operator reads the event delegate once. With no subscribers,
            // nothing happens. A handler removed on another thread between the check and the call
            // cannot cause a NullReferenceException here.
            this.GroupSelection?.Invoke(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// Triggers the event handler for the duplicate event handler function.
        /// </summary>
        /// <param name="device">Device object containing selected pinboardobject.</param>
        private void RaiseDuplicateSelectionEvent(WPFTouchPointDevice device)
        {
            this.DuplicateSelection?.Invoke(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// Triggers the event handler for the remove event handler function.
        /// </summary>
        /// <param name="device">Device object containing selected pinboardobject.</param>
        private void RaiseRemoveSelectionEvent(WPFTouchPointDevice device)
        {
            this.RemoveSelection?.Invoke(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// Triggers the event handler for the color event handler function.
        /// </summary>
        /// <param name="colorId">
        /// Id of selected color.
        /// </param>
        private void RaiseColorSelectionEvent(int colorId)
        {
            // Subscribers receive a new ChangeColorEventArgs for each selection, with only ColorId
            // set. Any other members it has keep their default values.
            this.ColorSelection?.Invoke(this, new ChangeColorEventArgs { ColorId = colorId });
        }

        /// <summary>
        /// Triggers the event handler for the cut event handler function.
        /// </summary>
        /// <param name="device">Device object containing selected pinboardobject.</param>
        private void RaiseCutSelectionEvent(WPFTouchPointDevice device)
        {
            this.CutSelection?.Invoke(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// Triggers the event handler for the copy event handler function.
        /// </summary>
        /// <param name="device">Device object containing selected pinboardobject.</param>
        private void RaiseCopySelectionEvent(WPFTouchPointDevice device)
        {
            this.CopySelection?.Invoke(this, new DeviceEventArgs(device));
        }

        /// <summary>
        /// Triggers the event handler for the export event handler function.
        /// </summary>
        /// <param name="device">Device object containing selected pinboardobject.</param>
        private void RaiseExportSelectionEvent(WPFTouchPointDevice device)
        {
            this.ExportSelection?.Invoke(this, new DeviceEventArgs(device));
        }
    }
}
