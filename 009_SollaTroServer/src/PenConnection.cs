/*
 * Wraps one Bluetooth pen device: it opens a link to the pen and passes requests and pen callbacks
 * between the rest of the server and one of two protocol objects. Connect builds a
 * BluetoothAdapter, and the adapter's connect callback picks PenCommV1 or PenCommV2 from the
 * reported parser class and binds it. Every public request method then switches on the runtime
 * type of PenComm and returns false when no protocol object is set. Callbacks from both protocols
 * come back through explicit interface methods, which tag each payload with the device address and
 * raise the matching public event. _maxForce is shared state: connect and status callbacks update
 * it, and every dot conversion reads it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Neosmartpen.Net;
using Neosmartpen.Net.Bluetooth;
using Neosmartpen.Net.Protocol.v1;
using Neosmartpen.Net.Protocol.v2;
using SollaTroServer.Extensions;
using TelroFen;
using Dot = Neosmartpen.Net.Dot;
using DotTypes = Neosmartpen.Net.DotTypes;

namespace SollaTroServer
{
    /// <summary>
    /// Implements both protocol callback interfaces, so one instance can be passed as the callback
    /// target to either PenComm constructor in Connect.
    /// </summary>
    public class PenConnection : IDisposable, PenCommV1Callbacks, PenCommV2Callbacks, IPenControllerEvent
    {
        /// <summary>
        /// Collects the section/owner addresses requested through the array overload of
        /// ListenToArea for V2 pens. The list sent to the pen is rebuilt from all of its entries,
        /// not only the latest call's arrays.
        /// </summary>
        private readonly PatternAddressRegistry _patternAddressRegistry = new PatternAddressRegistry();
        /// <summary>
        /// Force ceiling passed to every dot and stroke conversion. 128 is used until a connect or
        /// status callback reports the pen's own value.
        /// </summary>
        private int _maxForce = 128;
        /// <summary>
        /// Set by the first V2 dot and not reset anywhere in this class, Connect included, so only
        /// the first V2 dot in this object's lifetime is held back.
        /// </summary>
        private bool _firstDotReceived;
        /// <summary>
        /// DotType of that held-back first dot. It is copied onto the next dot and then set back to
        /// null, so it is applied exactly once.
        /// </summary>
        private DotTypes? _droppedDotType;
        /// <summary>
        /// Null until Connect's callback creates it, and null again after Dispose. Its runtime type
        /// selects the V1 or V2 branch in each request method.
        /// </summary>
        public PenComm PenComm { get; private set; }
        public BluetoothAdapter BluetoothAdapter { get; private set; }
        public PenDevice BluetoothDevice { get; }

        /// <summary>
        /// Only stores the device; no Bluetooth work happens until Connect is called.
        /// </summary>
        public PenConnection(PenDevice device)
        {
            BluetoothDevice = device;
        }

        /// <summary>
        /// Connect to bluetooth and start the bluetooth adapter.
        /// </summary>
        /// <param name="forcePair">forecfully start pairing</param>
        /// <returns>true if connected successfully.</returns>
        public bool Connect(bool forcePair = false)
        {
            // A repeated Connect replaces the previous adapter instead of leaving it open beside
            // the new one.
            BluetoothAdapter?.Dispose(); // Dispose of previous adapter if it exists
            // The adapter's timeout comes from application settings, not from the caller.
            BluetoothAdapter = new BluetoothAdapter(Settings.Default.PenConnectionTimeout);

            // Captured before the adapter call so that the callback can log the elapsed connection
            // time in seconds.
            DateTime timeStampPreConnection = DateTime.Now;
            Trace.WriteLine(@"Starting to connect to pen device " + BluetoothDevice.Address + "...", "Verbose");

            // The callback receives the parser class the adapter found for the device. It has to
            // create and bind a PenComm, because the success check after the call reads PenComm.
            if (BluetoothAdapter.Connect(BluetoothDevice.Address, deviceClass =>
            {
                DateTime timeStampPostConnection = DateTime.Now;
                string ts = $@"Finished connecting to pen device {BluetoothDevice.Address}... at {timeStampPostConnection.ToShortTimeString()},  connection took {(timeStampPostConnection - timeStampPreConnection).TotalSeconds} seconds";
                Trace.TraceInformation(ts);

                switch (deviceClass)
                {
                    case ParserClass.PARSER_CLASS_V1:
                        // The V1 protocol object is given a folder under the per-user local
                        // application data directory as its third argument; V2 gets no such path.
                        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalnezo", "SollaTroServer");
                        PenComm = new PenCommV1(this, null, path);
                        Trace.TraceInformation($"{nameof(PenConnection)}: Bind socket with v1 {deviceClass}");
                        break;
                    case ParserClass.PARSER_CLASS_V2:
                        PenComm = new PenCommV2(this, null);
                        Trace.TraceInformation($"{nameof(PenConnection)}: Bind socket with v2 {deviceClass}");
                        break;
                }

                // For a class that matches neither case, no new PenComm is created here, and Bind
                // is skipped while PenComm is still null.
                if (PenComm == null) return;
                // Attaches the chosen protocol object to the adapter; the second argument is
                // passed as null.
                BluetoothAdapter.Bind(PenComm, null);
            }, BluetoothDevice.ClassOfDevice, forcePair))
            {
                // A true result from the adapter is not enough on its own: the bound PenComm must
                // also report Alive.
                if (PenComm?.Alive == true)
                    return true;
            }
            // Every failure path, including an adapter that connected without producing a live
            // PenComm, ends with Disconnect before returning false.
            BluetoothAdapter.Disconnect();
            return false;
        }

        public void Dispose()
        {
            // Cleans the protocol object before dropping the adapter link, then sets both to null
            // so later ?. calls do nothing and the request methods return false.
            PenComm?.Clean();
            BluetoothAdapter?.Disconnect();
            BluetoothAdapter?.Dispose();
            PenComm = null;
            BluetoothAdapter = null;
        }

            #region IPenControllerEvent
        /// <summary>
        /// Each event below is raised from a protocol callback and carries the pen's Bluetooth
        /// address, so listeners that handle several pens can tell them apart.
        /// </summary>
        public event EventHandler<ConnectedEventArgs> Connected;
        public event EventHandler<PenEventArgs> Disconnected;
        public event EventHandler<PenEventArgs> Authenticated;
        public event EventHandler<PasswordRequestedEventArgs> PasswordRequested;
        public event EventHandler<SimpleResultEventArgs> PasswordChanged;

        /// <summary>
        /// Sends the password through whichever protocol is bound; returns false when no protocol
        /// object is set.
        /// </summary>
        public bool SendPassword(string password)
        {
            switch (PenComm)
            {
                case PenCommV1 pv1:
                    return pv1.ReqInputPassword(password);
                case PenCommV2 pv2:
                    return pv2.ReqInputPassword(password);
            }
            return false;
        }
        public event EventHandler<BatteryAlarmReceivedEventArgs> BatteryAlarmReceived;
        public event EventHandler<DotReceivedEventArgs> DotReceived;
        public event EventHandler<ImageProcessingInfoArgs> ImageProcessingInfoReceived;
        public event EventHandler<PenStatusReceivedEventArgs> PenStatusReceived;
        public event EventHandler<ImageProcessingErrorArgs> ImageProcessingErrorReceived;

        /// <summary>
        /// For V1 pens it sends the narrowest request the arguments allow. With (3, 27, 5) it
        /// targets one note, and with (3, 27, -1) every note of section 3, owner 27. If section or
        /// owner is -1, it requests with no arguments at all, whatever note is given.
        /// </summary>
        [Obsolete("Use ListenToArea(int[] sections, int[] owners) instead")]
        public bool ListenToArea(int section = -1, int owner = -1, int note = -1)
        {
            Trace.TraceInformation($"{this}:ListenToArea section:{section} owner:{owner} note:{note}");

            switch (PenComm)
            {
                case PenCommV1 pv1:
                    return section != -1 && owner != -1 && note != -1 ? pv1.ReqAddUsingNote(section, owner, note) :
                        section != -1 && owner != -1 ? pv1.ReqAddUsingNote(section, owner) : pv1.ReqAddUsingNote();
                case PenCommV2 pv2:
                    // V2 always passes section and owner through, -1 included. A given note is
                    // wrapped in a one-element array, and a -1 note becomes null.
                    return note != -1 ? pv2.ReqAddUsingNote(section, owner, new[] { note }) : pv2.ReqAddUsingNote(section, owner, null);
            }

            return false;
        }

        /// <summary>
        /// Both arrays are read at the same index, so owners must be at least as long as sections,
        /// and pairs are matched by position.
        /// </summary>
        public bool ListenToArea(int[] sections, int[] owners)
        {
            Trace.TraceInformation($"{this}:ListenToArea section:{string.Join(",", sections)} owner:{string.Join(",", owners)}");

            switch (PenComm)
            {
                case PenCommV1 pv1:
                    // V1 pens receive the arrays unchanged; the registry is not used for them.
                    return pv1.ReqAddUsingNote(sections, owners);
                case PenCommV2 pv2:

                    // For pens that only support 1 listen to area, translate the incoming request
                    // into something that's compatible with the pen.
                    // 1) registers each incoming section/owner pair to {section=-1, owner=-1, note=-1}
                    // 2) if _patternAddressRegistry contains {section=-1, owner=-1, note=-1} the pen connection is requested to listen to everything

                    // The incoming arrays of sections & owners are assumed to be of equal length.
                    // The incoming arrays may contain a mixture of{ section=-1,owner=X } and{ section=-1,owner=-1 }

                    // If the _patternAddressRegistry does not contain entries of new section,owner pair
                    // and all its entries do not already match the {section=-1, owner=-1, note=-1} then pen connection is not refreshed
                    bool needsPenConnectionRefresh = false;

                    // Example: with sections {3, -1} and owners {27, -1}, two addresses are
                    // registered with note and page set to -1. If either RegisterPattern call
                    // returns true, the pen is sent a new request.
                    for (int i = 0; i < sections.Length; i++)
                    {
                        var section = sections[i];
                        var owner = owners[i];
                        if (_patternAddressRegistry.RegisterPattern(new PatternAddress(section, owner, -1, -1))) { needsPenConnectionRefresh = true; }
                    }

                    // When no RegisterPattern call returned true, nothing is sent and false is
                    // returned.
                    if (!needsPenConnectionRefresh) { return false; }

                    // Looks up the registry entry keyed by four -1 values, which the comments here
                    // treat as listen to everything. While that entry is present it overrides
                    // every other registered pair.
                    if (_patternAddressRegistry.IsRegistered("-1.-1.-1.-1"))
                    {
                        Trace.TraceInformation("ListenToArea: listening to everything.");

                        // If we have a registered pattern that tells us to listen to everything
                        // ignore all others and ask to listen to everything
                        // Note that notes are also ignored
                        return pv2.ReqAddUsingNote();
                    }
                    else
                    {
                        // Only section and owner are kept, and duplicate pairs are removed before
                        // sending.
                        var asoList = _patternAddressRegistry.RegisteredPatternAddresses
                            .Select(a => new Tuple<int, int>(a.Section, a.Owner))
                            .Distinct();

                        // Both arrays are built from the same distinct sequence, enumerated once
                        // per array, so sectionList[i] and ownerList[i] stay a pair.
                        int[] sectionList = asoList.Select(t => t.Item1).ToArray();
                        int[] ownerList = asoList.Select(t => t.Item2).ToArray();

                        Trace.TraceInformation($"{this}:Sending to pen - section:{string.Join(",", sectionList)} owner:{string.Join(",", ownerList)}");

                        return pv2.ReqAddUsingNote(sectionList, ownerList);
                    }
            }
            return false;
        }
        public bool RequestOfflineDataList()
        {
            switch (PenComm)
            {
                case PenCommV1 pv1:
                    return pv1.ReqOfflineDataList();
                case PenCommV2 pv2:
                    // V2 first needs offline data enabled through ReqSetupOfflineData. The result
                    // of that call is not checked before the list request, which passes -1 for
                    // both section and owner.
                    pv2.ReqSetupOfflineData(true);
                    return pv2.ReqOfflineDataList(-1, -1);
            }
            return false;
        }
        /// <summary>
        /// deleteOnFinished only reaches the V2 call; V1 requests ignore it. A null pages array is
        /// passed on unchanged to either protocol.
        /// </summary>
        public bool RequestOfflineData(int section, int owner, int note, int[] pages = null, bool deleteOnFinished = true)
        {
            switch (PenComm)
            {
                case PenCommV1 pv1:
                    return pv1.ReqOfflineData(new OfflineDataInfo(section, owner, note, pages));
                case PenCommV2 pv2:
                    return pv2.ReqOfflineData(section, owner, note, deleteOnFinished, pages);
            }
            return false;
        }
        /// <summary>
        /// Both protocols receive the numeric value of the PenTipColor enum member.
        /// </summary>
        public bool SetPenLedColor(PenDevice.PenTipColor color)
        {
            switch (PenComm)
            {
                case PenCommV1 pv1:
                    return pv1.ReqSetupPenColor((int)color);
                case PenCommV2 pv2:
                    return pv2.ReqSetupPenColor((int)color);
            }
            return false;
        }
        public bool SetAutoPowerOn(bool isEnabled)
        {
            switch (PenComm)
            {
                case PenCommV1 pv1:
                    return pv1.ReqSetupPenAutoPowerOn(isEnabled);
                case PenCommV2 pv2:
                    return pv2.ReqSetupPenAutoPowerOn(isEnabled);
            }
            return false;

        }
        public bool RequestStatus()
        {
            switch (PenComm)
            {
                case PenCommV1 pv1:
                    return pv1.ReqPenStatus();
                case PenCommV2 pv2:
                    return pv2.ReqPenStatus();
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Used in the ListenToArea traces. When PenComm is null, the interpolation leaves the
        /// brackets empty.
        /// </summary>
        public override string ToString()
        {
            return $"{base.ToString()}: {BluetoothDevice.Name} {BluetoothDevice.Address} [{PenComm}]";
        }


        #region PenCommV2Callbacks
        void PenCommV2Callbacks.onDisconnected(IPenComm sender)
        {
            Disconnected?.Invoke(this, new PenEventArgs(BluetoothDevice.Address));
        }

        void PenCommV2Callbacks.onReceiveDot(IPenComm sender, Dot dot, ImageProcessingInfo imageProcessingInfo)
        {
            // The first V2 dot is swallowed: no event is raised for it, and only its DotType is
            // kept.
            if (!_firstDotReceived)
            {
                _firstDotReceived = true;
                _droppedDotType = dot.DotType;
            }
            else
            {
                // Restore what the stupid firmware breaks.
                if (_droppedDotType != null)
                {
                    // The next dot takes the saved type in place of its own. So a second dot that
                    // arrives with a different type is forwarded with the first dot's type.
                    dot.DotType = (DotTypes)_droppedDotType;
                    _droppedDotType = null;
                }
                // Converted with the current _maxForce before being raised. Image processing info,
                // when present, is raised as a second event stamped with the dot's timestamp and
                // its total, processed, success and transferred counts.
                DotReceived?.Invoke(this, new DotReceivedEventArgs(BluetoothDevice.Address, dot.ToDot(_maxForce)));
                if (imageProcessingInfo != null)
                    ImageProcessingInfoReceived?.Invoke(this, new ImageProcessingInfoArgs(BluetoothDevice.Address, dot.Timestamp, imageProcessingInfo.Total, imageProcessingInfo.Processed, imageProcessingInfo.Success, imageProcessingInfo.Transferred));
            }
        }

        void PenCommV1Callbacks.onReceiveDot(IPenComm sender, Dot dot)
        {
            // V1 dots are forwarded immediately; the first-dot hold-back used for V2 does not
            // apply here.
            DotReceived?.Invoke(this, new DotReceivedEventArgs(BluetoothDevice.Address, dot.ToDot(_maxForce)));
        }

        void PenCommV2Callbacks.onReceivePenStatus(IPenComm sender, bool locked, int passwdMaxReTryCount, int passwdRetryCount,
            long timestamp, short autoShutdownTime, int maxForce, int battery, int usedmem, bool useOfflineData, bool autoPowerOn,
            bool penCapPower, bool hoverMode, bool beep, short penSensitivity, PenCommV2.UsbMode usbmode, bool downsampling, string btLocalName,
            PenCommV2.DataTransmissionType dataTransmissionType)
        {
            // Status reports refresh _maxForce so that later conversions use the pen's current
            // value. maxForce, usbmode, downsampling and dataTransmissionType are not passed into
            // the V2 event.
            _maxForce = maxForce;
            PenStatusReceived?.Invoke(this, new PenStatusReceivedEventArgs(BluetoothDevice.Address, locked, passwdMaxReTryCount,
                passwdRetryCount, timestamp, autoShutdownTime, battery, usedmem, useOfflineData, autoPowerOn, penCapPower, hoverMode,
                beep, penSensitivity, btLocalName));
        }

        void PenCommV2Callbacks.onPenPasswordRequest(IPenComm sender, int retryCount, int resetCount)
        {
            PasswordRequested?.Invoke(this, new PasswordRequestedEventArgs(BluetoothDevice.Address, retryCount, resetCount));
        }

        void PenCommV2Callbacks.onPenPasswordSetUpResponse(IPenComm sender, bool result)
        {
            PasswordChanged?.Invoke(this, new SimpleResultEventArgs(BluetoothDevice.Address, result));
        }

        void PenCommV2Callbacks.onReceiveBatteryAlarm(IPenComm sender, int battery)
        {
            BatteryAlarmReceived?.Invoke(this, new BatteryAlarmReceivedEventArgs(BluetoothDevice.Address, battery));
        }

        void PenCommV1Callbacks.onConnected(IPenComm sender, int maxForce, string firmwareVersion)
        {
            _maxForce = maxForce;
            // The V1 connect callback supplies no device name, so the event is given a fixed model
            // string literal.
            Connected?.Invoke(this, new ConnectedEventArgs(BluetoothDevice.Address, firmwareVersion, "NWP-F110"));
        }

        void PenCommV2Callbacks.onConnected(IPenComm sender, string macAddress, string deviceName, string fwVersion, string protocolVersion,
            string subName, int maxForce)
        {
            // _maxForce is stored first. A request to turn downsampling off is then sent through a
            // cast that expects the sender to be the PenCommV2 created in Connect.
            _maxForce = maxForce;
            ((PenCommV2)sender).ReqSetupDownSampling(false);
            Connected?.Invoke(this, new ConnectedEventArgs(BluetoothDevice.Address, macAddress, deviceName, fwVersion, protocolVersion, subName));

        }

        void PenCommV2Callbacks.onPenAuthenticated(IPenComm sender)
        {
            Authenticated?.Invoke(this, new PenEventArgs(BluetoothDevice.Address));
        }

        void PenCommV1Callbacks.onPenAuthenticated(IPenComm sender)
        {
            Authenticated?.Invoke(this, new PenEventArgs(BluetoothDevice.Address));
        }

        void PenCommV1Callbacks.onDisconnected(IPenComm sender)
        {
            Disconnected?.Invoke(this, new PenEventArgs(BluetoothDevice.Address));
        }

        void PenCommV1Callbacks.onReceivedPenStatus(IPenComm sender, int timeoffset, long timetick, int maxForce, int battery,
            int usedmem, int pencolor, bool autopowerMode, bool accelerationMode, bool hoverMode, bool beep, short autoshutdownTime,
            short penSensitivity, string modelName)
        {
            // V1 status uses a different PenStatusReceivedEventArgs overload, which carries pen
            // colour and model name instead of the V2 lock and password fields.
            _maxForce = maxForce;
            PenStatusReceived?.Invoke(this, new PenStatusReceivedEventArgs(BluetoothDevice.Address, timeoffset, timetick, battery,
                usedmem, pencolor, autopowerMode, accelerationMode, hoverMode, beep, autoshutdownTime, penSensitivity, modelName));
        }
        #endregion

        #region PenCommV1Callbacks

        void PenCommV1Callbacks.onPenPasswordRequest(IPenComm sender, int retryCount, int resetCount)
        {
            PasswordRequested?.Invoke(this, new PasswordRequestedEventArgs(BluetoothDevice.Address, retryCount, resetCount));
        }

        void PenCommV1Callbacks.onPenPasswordSetUpResponse(IPenComm sender, bool result)
        {
            PasswordChanged?.Invoke(this, new SimpleResultEventArgs(BluetoothDevice.Address, result));
        }

        #endregion


        public event EventHandler<OfflineDataListReceivedEventArgs> OfflineDataListReceived;
        public event EventHandler<PenEventArgs> OfflineDataDownloadStarted;
        public event EventHandler<ProgressChangeEventArgs> OfflineDataDownloadProgressChanged;
        public event EventHandler<OfflineStrokeReceivedEventArgs> OfflineDataReceived;
        public event EventHandler<SimpleResultEventArgs> OfflineDataDownloadFinished;

        #region PenCommV2Callbacks

        void PenCommV1Callbacks.onOfflineDataList(IPenComm sender, OfflineDataInfo[] offlineNotes)
        {
            // Offline note descriptors are converted to pattern addresses by an extension method
            // before being raised. The V2 list callback below does the same.
            OfflineDataListReceived?.Invoke(this, new OfflineDataListReceivedEventArgs(BluetoothDevice.Address, offlineNotes.ToPatternAddresses()));
        }

        void PenCommV2Callbacks.onReceiveOfflineDataList(IPenComm sender, params OfflineDataInfo[] offlineNotes)
        {
            OfflineDataListReceived?.Invoke(this, new OfflineDataListReceivedEventArgs(BluetoothDevice.Address, offlineNotes.ToPatternAddresses()));
        }

        void PenCommV2Callbacks.onStartOfflineDownload(IPenComm sender)
        {
            OfflineDataDownloadStarted?.Invoke(this, new PenEventArgs(BluetoothDevice.Address));
        }

        void PenCommV1Callbacks.onStartOfflineDownload(IPenComm sender)
        {
            OfflineDataDownloadStarted?.Invoke(this, new PenEventArgs(BluetoothDevice.Address));
        }

        void PenCommV2Callbacks.onReceiveOfflineStrokes(IPenComm sender, int total, int amountDone, Stroke[] strokes)
        {
            // V2 delivers progress and strokes in one callback, so it raises a progress event and
            // then a stroke event. V1 reports these through separate callbacks.
            Trace.TraceInformation(@"onReceiveOfflineStrokes: " + amountDone + @"/" + total + @" (" + strokes.Length + @")");

            OfflineDataDownloadProgressChanged?.Invoke(this, new ProgressChangeEventArgs(BluetoothDevice.Address, total, amountDone));
            OfflineDataReceived?.Invoke(this, new OfflineStrokeReceivedEventArgs(BluetoothDevice.Address, strokes.ToServiceDotList(_maxForce)));
        }

        void PenCommV1Callbacks.onReceiveOfflineStrokes(IPenComm sender, Stroke[] strokes)
        {
            // V1 strokes are converted with the same _maxForce as V2 strokes but arrive without
            // progress counts.
            OfflineDataReceived?.Invoke(this, new OfflineStrokeReceivedEventArgs(BluetoothDevice.Address, strokes.ToServiceDotList(_maxForce)));
        }

        void PenCommV1Callbacks.onUpdateOfflineDownload(IPenComm sender, int total, int amountDone)
        {
            OfflineDataDownloadProgressChanged?.Invoke(this, new ProgressChangeEventArgs(BluetoothDevice.Address, total, amountDone));
        }

        void PenCommV2Callbacks.onFinishedOfflineDownload(IPenComm sender, bool result)
        {
            OfflineDataDownloadFinished?.Invoke(this, new SimpleResultEventArgs(BluetoothDevice.Address, result));
        }

        void PenCommV1Callbacks.onFinishedOfflineDownload(IPenComm sender, bool result)
        {
            OfflineDataDownloadFinished?.Invoke(this, new SimpleResultEventArgs(BluetoothDevice.Address, result));
        }

        /// <summary>
        /// The pen SDK is not throwing capturable exceptions, an event instead we can handle
        /// </summary>
        void PenCommV2Callbacks.onParsingError(IPenComm sender, Exception error)
        {
            // Parsing errors are only written to the trace; no event reaches listeners and the
            // connection is left as it is.
            Trace.TraceError($"Received parsing error from SollaTro: {error}");
        }


        #endregion

        #region Image Error

        // Image Error V1

        /// <summary>
        /// Capture the error sent from the penserver. This protocol sends the image error
        /// with the dot info.
        /// </summary>
        public void onErrorDetected(IPenComm sender, ErrorType errorType, long timestamp, Dot dot, string extraData, ImageProcessErrorInfo imageProcessErrorInfo)
        {
            // Fields from imageProcessErrorInfo are used when it is present: its timestamp
            // replaces the callback's, and each numeric field falls back to 0 when the info is
            // null. The dot argument is not used.
            ImageProcessingErrorReceived?.Invoke(this,
                new ImageProcessingErrorArgs(
                    BluetoothDevice.Address, // pen address
                    imageProcessErrorInfo?.Timestamp ?? timestamp, // timestamp
                    errorType.ToString(),
                    extraData, // the string part in extraData is the error message
                    imageProcessErrorInfo?.Force ?? 0,
                    imageProcessErrorInfo?.Brightness ?? 0,
                    imageProcessErrorInfo?.ExposureTime ?? 0,
                    imageProcessErrorInfo?.ProcessTime ?? 0,
                    imageProcessErrorInfo?.LabelCount ?? 0,
                    imageProcessErrorInfo?.ErrorCode ?? 0,
                    imageProcessErrorInfo?.ClassType ?? 0,
                    imageProcessErrorInfo?.ErrorCount ?? 0
            ));
        }

        // Image Error V2

        /// <summary>
        /// Capture the error sent from the penserver. This protocol attaches the image error data
        /// to each dot so the actual received timestamp is not closely tied to the timestamp of 
        /// the error.
        /// </summary>
        public void onErrorDetected(IPenComm sender, ErrorType errorType, long timestamp, Dot dot, string extraData)
        {
            // This overload has no image error info, so every numeric field is sent as 0. Only the
            // address, timestamp, error type and extraData carry data.
            ImageProcessingErrorReceived?.Invoke(this,
                new ImageProcessingErrorArgs(
                    BluetoothDevice.Address, // pen address
                    timestamp, // timestamp
                    errorType.ToString(),
                    extraData, // the string part in extraData is the error message
                    0,
                    0,
                    0,
                    0,
                    0,
                    0,
                    0,
                    0
            ));

        }

        #endregion

        /// <summary>
        /// This is the return handle for the getPenProfileInfo call
        /// </summary>
        public void onPenProfileReceived(IPenComm sender, PenProfileReceivedCallbackArgs args)
        {

        }

        #region blank functions

        /// <summary>
        /// The empty handlers from here on satisfy the callback interfaces. The setup responses,
        /// firmware update notices and note acceptance results they receive are discarded and raise
        /// no event.
        /// </summary>
        void PenCommV2Callbacks.onRemovedOfflineData(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenOfflineDataSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenTimestampSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenSensitivitySetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenAutoShutdownTimeSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenAutoPowerOnSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenCapPowerOnOffSetupResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenBeepSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenHoverSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenColorSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenUsbModeSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenDownSamplingSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenBtLocalNameSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenFscSensitivitySetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onPenDataTransmissionTypeSetUpResponse(IPenComm sender, bool result)
        {

        }

        /// <summary>
        /// Declared public rather than as an explicit interface member, like the onErrorDetected
        /// handlers; its result is ignored as well.
        /// </summary>
        public void onPenBeepAndLightResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onReceiveFirmwareUpdateStatus(IPenComm sender, int total, int amountDone)
        {

        }

        void PenCommV2Callbacks.onReceiveFirmwareUpdateResult(IPenComm sender, bool result)
        {

        }

        /// <summary>
        /// V1 pen up/down notices are dropped, and V1 dot types are not adjusted anywhere in this
        /// class.
        /// </summary>
        void PenCommV1Callbacks.onUpDown(IPenComm sender, bool isUp)
        {

        }

        void PenCommV1Callbacks.onPenSensitivitySetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV1Callbacks.onPenAutoShutdownTimeSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV1Callbacks.onPenBeepSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV1Callbacks.onPenAutoPowerOnSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV1Callbacks.onPenHoverSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV1Callbacks.onPenColorSetUpResponse(IPenComm sender, bool result)
        {

        }

        void PenCommV1Callbacks.onReceivedFirmwareUpdateStatus(IPenComm sender, int total, int amountDone)
        {

        }

        void PenCommV1Callbacks.onReceivedFirmwareUpdateResult(IPenComm sender, bool result)
        {

        }

        void PenCommV2Callbacks.onAvailableNoteAccepted(IPenComm sender, bool result)
        {

        }

        void PenCommV1Callbacks.onAvailableNoteAccepted(IPenComm sender, bool result)
        {

        }

        #endregion
    }
}
