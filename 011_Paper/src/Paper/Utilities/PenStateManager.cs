/*
 * Turns operating-mode events from the stroke service proxy into pen notifications and holds the
 * pen-state adapters that share one StateViewModel. Initialize must run first: it creates
 * PenStateAdapters, stores the callback and view model the event handler reads, subscribes to the
 * proxy and adds the two adapters. Dispose only drops the adapter list.
 */
using InputFramework.MultiUserControls.Utilities;
using TelroFen.Client;
using PenStateLibrary.Helper;
using PenStateLibrary.ViewModel;
using StrokeServiceProxyLib;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Paper.Utilities
{
    using System.Collections.Generic;

    using Paper.ViewModel;

    public class PenStateManager : IDisposable
    {
        /// <summary>
        /// Receives every notification built by OnPenOperatingModeStatusChanged, and is set only by
        /// Initialize.
        /// </summary>
        private Action<PenStateLibrary.ViewModel.PenNotificationViewModel> _onPenOperatingModeStateChanged;

        /// <summary>
        /// Used to map a serial from an event to a connected pen model. The same instance is handed
        /// to both adapters.
        /// </summary>
        private StateViewModel _penStateViewModel;

        /// <summary>
        /// Null until Initialize runs, and null again after Dispose.
        /// </summary>
        public List<PenStateAdapterBase> PenStateAdapters { get; private set; }

        /// <summary>
        /// Contains no await, so the whole body runs synchronously before the returned task
        /// completes.
        /// </summary>
        public async Task Initialize(
            StrokeServiceProxyLib.StrokeServiceProxy strokeServiceProxy,
            StateViewModel penStateViewModel,
            Action<PenNotificationViewModel> onPenOperatingModeStatusChanged)
        {
           
            // Prepare pen statuses
            this.PenStateAdapters = new List<PenStateAdapterBase>();

            this._onPenOperatingModeStateChanged = onPenOperatingModeStatusChanged;
            this._penStateViewModel = penStateViewModel;
            // Both fields the handler reads are already assigned here, so an event raised after
            // subscription finds them set.
            strokeServiceProxy.OnOperatingModeStatusEvent +=
                OnPenOperatingModeStatusChanged;
            this.PenStateAdapters.Add(new EvmetixStrokeServicePenStateAdapter(penStateViewModel, strokeServiceProxy));

            // The SollaTro client is the shared singleton instance, not one owned by this manager.
            var sollaTroClient = Singleton<SollaTroManagerClient>.Instance;
            this.PenStateAdapters.Add(new SollaTroStateAdapter(penStateViewModel, sollaTroClient));
        }

        private void OnPenOperatingModeStatusChanged(string penSerial, byte opMode)
        {
            // Events for serials with no connected pen model produce no notification. A found
            // model supplies the name and serial, and the notification always carries Id 1 and the
            // fixed message below.
            var penState = this._penStateViewModel.GetConnectedPenStateModel(penSerial);
            if (penState != null)
            {
                var penNotification = new PenNotificationViewModel()
                {
                    Name = penState.PenName,
                    IsBatteryNotification = true,
                    Serial = penState.PenSerial,
                    Id = 1,
                    Message = "Pen is not in reliable streaming mode",
                };
                this._onPenOperatingModeStateChanged((penNotification));
            }

        }

        public void Dispose()
        {
            this.PenStateAdapters = null;
        }
    }
}
