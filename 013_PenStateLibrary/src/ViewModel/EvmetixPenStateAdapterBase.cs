/*
 * Turns pen events from two sources into updates on per-pen PenStateViewModel objects held by a
 * StateViewModel. The abstract base owns the event logic: connect reuses a known pen model or
 * builds one, registers it as connected and requests its battery capacity; stroke, coordinate and
 * decoding events update counters and call the view model's error processing; battery and
 * disconnect events set flags or unregister the pen. Pen down, pen up and battery events for a pen
 * that is not connected first connect it through GetOrCreateConnectedPenStateModel, while
 * coordinate, decoding-status and disconnect events for such a pen are ignored.
 * EvmetixSpcdPenStateAdapter listens to a DPPenManagerClass and turns its DP_PenType into text;
 * EvmetixStrokeServicePenStateAdapter listens to a StrokeServiceProxy whose events already carry
 * text, so most attach straight to the base handlers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DPMainController;
using InputFramework.MultiUserControls;
using InputFramework.MultiUserControls.Utilities;

namespace PenStateLibrary.ViewModel
{
    /// <summary>
    /// Shared event handling for both pen sources; subclasses only subscribe to their source and
    /// supply the battery-capacity request.
    /// </summary>
    public abstract class EvmetixPenStateAdapterBase : PenStateAdapterBase
    {
        protected EvmetixPenStateAdapterBase(StateViewModel viewModel) : base(viewModel)
        {
        }

        /// <summary>
        /// DP_PEN_TYPE_NEO1 maps to "ADP-601", and every other pen type maps to "ADP".
        /// </summary>
        public static string PenTypeToString(DP_PenType penType)
        {
            if (penType == DP_PenType.DP_PEN_TYPE_NEO1)
                return "ADP-601";
            else
                return "ADP";
        }

        /// <summary>
        /// Drops every character outside 0–9 and A–Z after upper-casing, then reads the rest as
        /// base 36. Example: "ab-12 3" becomes "AB-12 3", then "AB123", which is passed to
        /// Base36ToNumber. A null serial throws at ToUpperInvariant.
        /// </summary>
        public static long GetPenIdFromSerial(string penSerial)
        {
            const string encodingTable = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            string onlyAlphaSerial = "";
            string txt = penSerial.ToUpperInvariant();

            for (var i = 0; i < txt.Length; i++)
            {
                char ch = txt[i];
                if (encodingTable.Contains(ch))
                {
                    onlyAlphaSerial += ch.ToString();
                }
            }

            return Base36.Base36ToNumber(onlyAlphaSerial);
        }

        /// <summary>
        /// Each subclass forwards this to its own event source; the capacity is recorded later,
        /// when a remaining-capacity event arrives.
        /// </summary>
        protected abstract void RequestRemainingBatteryCapacity(string penSerial);

        protected void OnEvmetixPenDown(string penSerial, string penType, UInt64 time, byte penDownSeqNbr,
            string penTipType, bool isValidColor, byte r, byte g, byte b, bool isSpcdGenerated)
        {
            // A pen-down from a pen not yet connected connects it first, so the state is never
            // lost.
            var penStateModel = GetOrCreateConnectedPenStateModel(penSerial, penType, time);
            penStateModel.PenActive = true;
            penStateModel.StrokeEventCnt++;
        }

        protected void OnEvmetixPenUp(string penSerial, string penType, UInt64 time, byte penDownSeqNbr, bool isSpcdGenerated)
        {
            var penStateModel = GetOrCreateConnectedPenStateModel(penSerial, penType, time);
            penStateModel.PenActive = false;

            // Update penStateModel.OngoingErrorState
            ViewModel.UpdateAndProcessDecodingErrors(penStateModel);
            // Error processing runs before the counters are reset below, so it sees the totals of
            // the stroke that just ended.
            ViewModel.UpdateAndProcessPatternErrors(penStateModel);

            // reset counters
            penStateModel.StrokeEventCnt = 1;
            penStateModel.DecodeFailedCnt = 0;
            penStateModel.NonEvmetixPaperCnt = 0;
        }

        protected void OnEvmetixPenDecodingStatus(string penSerial, string penType, UInt64 time, byte imgSeqNbr, DP_DecodingStatusType decodingStatusType)
        {
            var penStateModel = ViewModel.GetConnectedPenStateModel(penSerial);
            // Status for a pen that is not connected is dropped.
            if (penStateModel != null)
            {
                switch (decodingStatusType)
                {
                    // A failed decode counts toward both totals and re-evaluates decoding errors
                    // at once, not only at pen up.
                    case DP_DecodingStatusType.DP_NOT_DECODED:
                        penStateModel.DecodeFailedCnt++;
                        penStateModel.StrokeEventCnt++;
                        
                        // Update penStateModel.OngoingErrorState
                        ViewModel.UpdateAndProcessDecodingErrors(penStateModel);
                        break;
                    // Outside the mapping counts as non-Evmetix paper like the next case, and also
                    // sets SegmentLockedFlag.
                    case DP_DecodingStatusType.DP_OUTSIDE_SD_FS_MAPPING:
                        penStateModel.NonEvmetixPaperCnt++;
                        penStateModel.StrokeEventCnt++;
                        penStateModel.SegmentLockedFlag = true;
                        break;
                    case DP_DecodingStatusType.DP_PAPER_NOT_REGISTERED_IN_SEGMENT:
                        penStateModel.NonEvmetixPaperCnt++;
                        penStateModel.StrokeEventCnt++;
                        break;
                    // Any other status leaves the pen state untouched.
                    default:
                        return;
                }
            }
        }

        protected void OnEvmetixNewCoordinate(string penSerial, string penType, UInt64 time, string page, int x, int y,
            byte imgSeqNbr, byte force)
        {
            var penStateModel = ViewModel.GetConnectedPenStateModel(penSerial);
            if (penStateModel != null)
            {
                // A new page restarts the page's decoding error total. Example: moving from page
                // "1.2" to "1.3" sets LastPage to "1.3" and the total to 0.
                if (!penStateModel.LastPage.Equals(page))
                {
                    penStateModel.LastPage = page;
                    penStateModel.TotalPageDecodingErrorCnt = 0;
                }

                penStateModel.StrokeEventCnt++;
                // Local wall-clock time of the latest tracked coordinate, not the pen's own time
                // argument.
                penStateModel.LastTrackingEventTimeStamp = DateTime.Now;

                // Update penStateModel.OngoingErrorState
                ViewModel.UpdateAndProcessDecodingErrors(penStateModel);
            }
        }

        protected void OnEvmetixPenBatteryCritical(string penSerial, string penType, UInt64 time)
        {
            var penStateModel = GetOrCreateConnectedPenStateModel(penSerial, penType, time);
            penStateModel.PenBatteryCritical = true;
        }

        protected void OnEvmetixPenBatteryWarning(string penSerial, string penType, UInt64 time)
        {
            var penStateModel = GetOrCreateConnectedPenStateModel(penSerial, penType, time);
            penStateModel.PenBatteryWarning = true;
        }

        protected void OnEvmetixRemainingBatteryCapacity(string penSerial, string penType, UInt64 time, byte capacity)
        {
            var penStateModel = GetOrCreateConnectedPenStateModel(penSerial, penType, time);
            penStateModel.PenRemainingBatteryCapacity = capacity;
        }

        protected void OnEvmetixPenDisconnected(string penSerial, string penType, UInt64 time)
        {
            var penStateModel = ViewModel.GetConnectedPenStateModel(penSerial);
            if (penStateModel != null)
            {
                ViewModel.DisconnectPen(penStateModel);
            }
        }

        protected void OnEvmetixPenConnected(string penSerial, string penType, UInt64 time, string productName, ushort pid)
        {
            // A pen known from before is reused with its stored state; only an unknown pen gets a
            // new model.
            var penStateModel = this.ViewModel.GetKnownPenStateModel(penSerial);

            if (penStateModel == null)
            {
                // Keeps at most the last six characters. Example: serial "ABCDEFGH12" with type
                // "ADP-601" gives "ADP-601 (EFGH12)"; a serial of six or fewer characters is kept
                // whole.
                string shortSerial = penSerial.Length > 6 ? penSerial.Substring(penSerial.Length - 6) : penSerial;
                string name = penType + " (" + shortSerial + ")";
                long id = GetPenIdFromSerial(penSerial);

                penStateModel = new PenStateViewModel()
                {
                    PenId = id,
                    PenName = name,
                    PenSerial = penSerial,
                    PenType = penType.ToString(),
                    PenConnected = true
                };
            }            
            
            // Runs for new and known models alike, registering the pen as connected.
            ViewModel.ConnectPen(penStateModel);

            // Uses the model's stored serial, which for a known pen comes from that earlier model.
            RequestRemainingBatteryCapacity(penStateModel.PenSerial);
        }

        protected void SetIsBluetoothDevice(string penSerial, bool isBluetoothDevice)
        {
            // Only a currently connected pen is updated; otherwise the flag is dropped.
            var penStateModel = ViewModel.GetConnectedPenStateModel(penSerial);
            if (penStateModel != null)
            {
                penStateModel.IsBluetoothDevice = isBluetoothDevice;
            }
        }

        /// <summary>
        /// Connects a missing pen with an empty product name and pid 0, then looks it up again so
        /// callers get the model just registered.
        /// </summary>
        private PenStateViewModel GetOrCreateConnectedPenStateModel(string penSerial, string penType, UInt64 time)
        {
            var penStateModel = ViewModel.GetConnectedPenStateModel(penSerial);
            if (penStateModel == null)
            {
                OnEvmetixPenConnected(penSerial, penType, time, "", 0);
                penStateModel = ViewModel.GetConnectedPenStateModel(penSerial);
            }

            return penStateModel;
        }
    }

    /// <summary>
    /// Pen source backed by DPPenManagerClass; each subscribed handler converts DP_PenType to text
    /// through PenTypeToString and calls the matching base handler.
    /// </summary>
    public class EvmetixSpcdPenStateAdapter : EvmetixPenStateAdapterBase
    {
        private readonly DPPenManagerClass _penManager;

        public EvmetixSpcdPenStateAdapter(StateViewModel viewModel, DPPenManagerClass penManager) : base(viewModel)
        {
            _penManager = penManager;
            penManager.PenConnected += PenManagerOnPenConnected;
            penManager.PenDisconnected += PenManagerOnPenDisconnected;
            penManager.PenBatteryWarning += PenManagerOnPenBatteryWarning;
            penManager.PenBatteryCritical += PenManagerOnPenBatteryCritical;
            penManager.RemainingBatteryCapacity += PenManagerOnRemainingBatteryCapacity;
            penManager.PenDown += PenManagerOnPenDown;
            penManager.PenUp += PenManagerOnPenUp;
            penManager.NewCoordinate += PenManagerOnNewCoordinate;
            penManager.PenDecodingStatus += PenManagerOnPenDecodingStatus;
        }

        protected override void RequestRemainingBatteryCapacity(string penSerial)
        {
            _penManager.RequestRemainingBatteryCapacity(penSerial);
        }

        /// <summary>
        /// GetPenInfo fills many out values, but only the product name is used here.
        /// </summary>
        private String GetProductNameFull(string penSerial)
        {
            String productName;
            String vid;
            String pid;
            String connectionType;
            String reportVersion;
            ushort uVid;
            ushort uPid;
            byte batteryCapacity;
            _penManager.GetPenInfo(penSerial, out productName, out vid, out pid, out connectionType, out reportVersion,
                out uVid, out uPid, out batteryCapacity);
            return productName;
        }

        private void PenManagerOnPenConnected(string serial, DP_PenType type, UInt64 time, string name, UInt16 pid)
        {
            this.OnEvmetixPenConnected(serial, PenTypeToString(type), time, name, pid);
            // Runs after the connect call because SetIsBluetoothDevice only updates a pen that is
            // already connected; any product name other than "ADP_601" counts as Bluetooth.
            SetIsBluetoothDevice(serial, GetProductNameFull(serial) != "ADP_601");
        }

        private void PenManagerOnPenDisconnected(string serial, DP_PenType type, ulong time)
        {
            this.OnEvmetixPenDisconnected(serial, PenTypeToString(type), time);
        }

        private void PenManagerOnPenBatteryWarning(string serial, DP_PenType type, ulong time)
        {
            this.OnEvmetixPenBatteryWarning(serial, PenTypeToString(type), time);
        }

        private void PenManagerOnPenBatteryCritical(string serial, DP_PenType type, ulong time)
        {
            this.OnEvmetixPenBatteryCritical(serial, PenTypeToString(type), time);
        }

        private void PenManagerOnRemainingBatteryCapacity(string serial, DP_PenType type, ulong time, byte capacity)
        {
            this.OnEvmetixRemainingBatteryCapacity(serial, PenTypeToString(type), time, capacity);
        }

        private void PenManagerOnPenDown(string serial, DP_PenType type, ulong time, byte penDownSeqNbr, DP_PenTipType tipType, bool isValidColor, byte r, byte g, byte b,
            bool isSpcdGenerated)
        {
            // The tip type enum is passed on as its name text.
            this.OnEvmetixPenDown(serial, PenTypeToString(type), time, penDownSeqNbr, tipType.ToString(), isValidColor, r, g, b,
                isSpcdGenerated);
        }

        private void PenManagerOnPenUp(string serial, DP_PenType type, ulong time, byte penDownSeqNbr, bool isSpcdGenerated)
        {
            this.OnEvmetixPenUp(serial, PenTypeToString(type), time, penDownSeqNbr, isSpcdGenerated);
        }

        private void PenManagerOnNewCoordinate(string serial, DP_PenType type, ulong time, string page, int x, int y, byte imgSeqNbr, byte force)
        {
            this.OnEvmetixNewCoordinate(serial, PenTypeToString(type), time, page, x, y, imgSeqNbr, force);
        }

        private void PenManagerOnPenDecodingStatus(string serial, DP_PenType type, ulong time, byte imgSeqNbr, DP_DecodingStatusType statusType)
        {
            OnEvmetixPenDecodingStatus(serial, PenTypeToString(type), time, imgSeqNbr, statusType);
        }
    }

    /// <summary>
    /// Pen source backed by StrokeServiceProxy; its event signatures match the base handlers, so
    /// most attach to them directly.
    /// </summary>
    public class EvmetixStrokeServicePenStateAdapter : EvmetixPenStateAdapterBase
    {
        private readonly StrokeServiceProxyLib.StrokeServiceProxy _strokeServiceProxy;

        public EvmetixStrokeServicePenStateAdapter(StateViewModel viewModel,
            StrokeServiceProxyLib.StrokeServiceProxy strokeServiceProxy) : base(viewModel)
        {
            _strokeServiceProxy = strokeServiceProxy;
            strokeServiceProxy.OnPenConnectedEvent += StrokeServiceProxyOnPenConnectedEvent;
            strokeServiceProxy.OnPenDisconnectedEvent += OnEvmetixPenDisconnected;
            strokeServiceProxy.OnPenBatteryWarningEvent += OnEvmetixPenBatteryWarning;
            strokeServiceProxy.OnPenBatteryCriticalEvent += OnEvmetixPenBatteryCritical;
            strokeServiceProxy.OnRemainingBatteryCapacityEvent += OnEvmetixRemainingBatteryCapacity;
            strokeServiceProxy.OnPenDownEvent += OnEvmetixPenDown;
            strokeServiceProxy.OnPenUpEvent += OnEvmetixPenUp;
            strokeServiceProxy.OnPenInfoEvent += _strokeServiceProxy_OnPenInfoEvent;
            // The proxy's decoding status is cast to DP_DecodingStatusType so it takes the same
            // switch as the other source.
            strokeServiceProxy.OnPenDecodingStatusEvent += (serial, type, time, nbr, statusType) =>
                OnEvmetixPenDecodingStatus(serial, type, time, nbr, (DP_DecodingStatusType) statusType);
            strokeServiceProxy.OnNewCoordinateEvent += OnEvmetixNewCoordinate;
        }

        private void StrokeServiceProxyOnPenConnectedEvent(string serial, string type, UInt64 time, string name, UInt16 pid)
        {
            OnEvmetixPenConnected(serial, type, time, name, pid);
            // The Bluetooth flag is set only when the pen info reply arrives in the OnPenInfoEvent
            // handler.
            _strokeServiceProxy.RequestPenInfo(serial);
        }

        private void _strokeServiceProxy_OnPenInfoEvent(string penSerial, string penType, ulong time, string productName, string reportDefinitionVersion, string penSerialReal, string hwVersion, string swVersion, string btAddress, ushort vid, ushort pid)
        {
            // Runs on the thread pool, and the task is passed to Forget rather than awaited.
            Task.Run(() => SetIsBluetoothDevice(penSerial, productName != "ADP_601")).Forget();
        }

        protected override void RequestRemainingBatteryCapacity(string penSerial)
        {
            _strokeServiceProxy.RequestRemainingBatteryCapacity(penSerial);
        }
    }
}
