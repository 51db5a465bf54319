/*
 * Creates one ToolMenuViewModel per InteractingUser on first request and returns the same instance
 * afterwards; every instance shares the history and ink managers passed to the constructor.
 * IsTouchUserMenuEnabled gates only the primary multi-touch user, for whom Get returns null while
 * the flag is false. OnMenusGrabbed moves the history region from a menu's old owner to its new
 * one.
 */
using InputFramework.MultiUserControls.Ink;
using InputFramework.WPFDevices;
using Qualadex.Menu;
using Qualadex.UndoRedo;
using System;
using System.Collections.Generic;

namespace Qualadex.ToolMenu
{
    public class ToolMenuViewModelFactory
    {
        private HistoryManager _historyManager;
        private InkInputManager _inkInputManager;

        public ToolMenuViewModelFactory(HistoryManager historyManager, InkInputManager inkInputManager, bool isTouchUserMenuEnabled = true)
        {
            if (historyManager == null)
            {
                throw new ArgumentNullException("historyManager");
            }

            if (inkInputManager == null)
            {
                throw new ArgumentNullException("inkInputManager");
            }

            _historyManager = historyManager;
            _inkInputManager = inkInputManager;
            this.IsTouchUserMenuEnabled = isTouchUserMenuEnabled;
        }

        public bool IsTouchUserMenuEnabled { get; set; }

        private Dictionary<InteractingUser, ToolMenuViewModel> _viewModels = new Dictionary<InteractingUser, ToolMenuViewModel>();

        /// <summary>
        /// Resolves the user from the device's underlying Device; a null device or a null user
        /// throws rather than returning null.
        /// </summary>
        public ToolMenuViewModel Get(InkInputDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }

            if (device.Device.User == null)
            {
                throw new ArgumentOutOfRangeException("device", "InkInputDevice.Device.User is null");
            }
            return this.Get(device.Device.User);
        }

        public ToolMenuViewModel Get(InteractingUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            // get a tool view based on the user
            if (!this.IsTouchUserMenuEnabled && user == InteractingUser.PrimaryMultiTouchUser)
            {
                return null;
            }

            // Disabling the touch menu does not drop a cached model, so re-enabling returns the
            // same instance.
            if (this._viewModels.ContainsKey(user))
            {
                return this._viewModels[user];
            }

            // Built lazily with the shared managers and stored before being returned, so later
            // calls for this user get this same object.
            var viewModel = new ToolMenuViewModel(user, _historyManager, _inkInputManager);
            this._viewModels[user] = viewModel;
            return viewModel;
        }

        internal void OnMenusGrabbed(InteractingUser newOwner, InteractingUser oldOwner)
        {
            Telemetry.TelemetryHelper.Instance.TrackToolMenuEvent("Grab");

            // Without a HistoryRegionManager, only the telemetry event is recorded.
            if (this._historyManager.HistoryRegionManager != null)
            {
                this._historyManager.HistoryRegionManager.GrabRegion(oldOwner, newOwner);
            }
        }
    }
}
