/*
 * Translates SollaTroManagerClient events into changes on the StateViewModel's pen models.
 * Connection and disconnection add and remove pens, dots toggle PenActive, and battery alarms and
 * status replies update battery state. Every handler except the connect one looks up the connected
 * pen by id and does nothing when none is found.
 */
using TelroFen;
using TelroFen.Client;

namespace PenStateLibrary.ViewModel
{
    public class SollaTroStateAdapter : PenStateAdapterBase
    {
        /// <summary>
        /// Alarm levels below this are critical: 9 sets PenBatteryCritical, while 10 or more sets
        /// PenBatteryWarning.
        /// </summary>
        private const int BatteryCriticalLimit = 10;
        public SollaTroStateAdapter(StateViewModel viewModel, SollaTroManagerClient sollaTroManager) : base(viewModel)
        {
            sollaTroManager.Connected += SollaTroManagerOnConnected;
            sollaTroManager.Disconnected += SollaTroManagerOnDisconnected;
            sollaTroManager.BatteryAlarmReceived += SollaTroManagerOnBatteryAlarmReceived;
            sollaTroManager.DotReceived += SollaTroManagerOnDotReceived;
            sollaTroManager.PenStatusReceived += SollaTroManagerOnPenStatusReceived;
        }

        private void SollaTroManagerOnDotReceived(object sender, DotReceivedEventArgs e)
        {
            if (e.Dot.DotType == DotTypes.Paper || e.Dot.DotType == DotTypes.NeoStudy)
                return;

            var penStateModel = ViewModel.GetConnectedPenStateModel(e.PenId);
            if (penStateModel != null)
            {
                // Only a stroke's first (PEN_DOWN) and last (PEN_UP) dots toggle activity; other
                // dot types leave PenActive as it was.
                if (e.Dot.DotType == DotTypes.PEN_DOWN)
                    penStateModel.PenActive = true;
                else if (e.Dot.DotType == DotTypes.PEN_UP)
                    penStateModel.PenActive = false;
            }
        }

        private void SollaTroManagerOnBatteryAlarmReceived(object sender, BatteryAlarmReceivedEventArgs e)
        {
            var penStateModel = ViewModel.GetConnectedPenStateModel(e.PenId);
            if (penStateModel != null)
            {
                penStateModel.PenRemainingBatteryCapacity = e.Battery;
                // Each alarm first stores the level, then sets exactly one flag; the flag setters
                // raise their events only on a false-to-true change.
                if (e.Battery < BatteryCriticalLimit)
                    penStateModel.PenBatteryCritical = true;
                else
                    penStateModel.PenBatteryWarning = true;
            }
        }

        private void SollaTroManagerOnDisconnected(object sender, PenEventArgs e)
        {
            var penStateModel = ViewModel.GetConnectedPenStateModel(e.PenId);
            if (penStateModel != null)
            {
                ViewModel.DisconnectPen(penStateModel);
            }
        }

        private void SollaTroManagerOnConnected(object sender, ConnectedEventArgs e)
        {
            // A pen already connected under this id goes through DisconnectPen before the new
            // connection is made.
            var penStateModel = ViewModel.GetConnectedPenStateModel(e.PenId);
            if (penStateModel != null)
            {
                ViewModel.DisconnectPen(penStateModel);
            }

            // A previously known model is reused as is; otherwise a new one is built. Its name is
            // the device name, or a fixed fallback when that is null, plus the last six characters
            // of the id. For example, id 9C7BD2AB1234 gives the suffix (AB1234), and ids of six or
            // fewer characters are used whole. PenType depends only on whether ProtocolVersion is
            // null.
            var knownPenModel = ViewModel.GetKnownPenStateModel(e.PenId) ??
                                new PenStateViewModel
                                {
                                    PenId = e.PenIdAsLong,
                                    PenName = (e.DeviceName ?? "Neo smartpen N2") + " (" + (e.PenId.Length > 6 ? e.PenId.Substring(e.PenId.Length - 6) : e.PenId) + ")",
                                    PenSerial = e.PenId,
                                    PenType = e.ProtocolVersion != null ? "N2-V1" : "N2-V2",
                                    PenConnected = true
                                };
            ViewModel.ConnectPen(knownPenModel);

            // The sender must be a SollaTroManagerClient or the cast throws. Status is requested
            // only after ConnectPen so that PenStatusReceived can find the connected model when
            // the reply arrives.
            var manager = (SollaTroManagerClient) sender;
            manager.RequestPenStatus(e.PenId);
        }
        
        private void SollaTroManagerOnPenStatusReceived(object sender, PenStatusReceivedEventArgs e)
        {
            var penStateModel = ViewModel.GetConnectedPenStateModel(e.PenId);
            if (penStateModel != null)
            {
                penStateModel.PenRemainingBatteryCapacity = e.Battery;
            }
        }
    }
}
