// Stand-in for the Neo smartpen SDK's protocol handlers (Neosmartpen.Net PenComm, PenCommV1, PenCommV2).
// Instead of a Bluetooth socket, a handler is bound to a StandInPen: each Req* call is handed to the pen,
// and the pen's answers come back through the protocol's callbacks on the pen's own thread.
using System.Collections.Generic;
using System.Linq;
using Neosmartpen.Net.Protocol.v1;
using Neosmartpen.Net.Protocol.v2;

namespace Neosmartpen.Net
{
    public abstract class PenComm : IPenComm
    {
        public static bool FilterOnlineEvents { get; set; }
        public static bool SendUpEventsOnPageChange { get; set; }
        public static bool SendDownEventsOnPageChange { get; set; }

        internal StandInPen Pen { get; set; }

        public bool Alive => Pen != null;

        /// <summary>
        /// Releases the pen; later requests return false.
        /// </summary>
        public void Clean() => Pen = null;

        public override string ToString() => $"{GetType().Name} {Pen?.Address ?? "unbound"}";

        protected bool Request(System.Action<StandInPen> request)
        {
            var pen = Pen;
            if (pen == null)
            {
                return false;
            }

            pen.Post(() => request(pen));
            return true;
        }

        // What the pen reports, each in the protocol's own callback form.
        internal abstract void OnConnected(StandInPen pen);
        internal abstract void OnPasswordRequest(int retryCount, int resetCount);
        internal abstract void OnAuthenticated();
        internal abstract void OnDot(Dot dot);
        internal abstract void OnStatus(StandInPen pen);
        internal abstract void OnBatteryAlarm(int battery);
        internal abstract void OnOfflineDataList(OfflineDataInfo[] notes);
        internal abstract void OnOfflineData(List<Stroke> strokes);
        internal abstract void OnDisconnected();

        protected static IEnumerable<(int Total, int Done, Stroke Stroke)> Progress(List<Stroke> strokes)
        {
            var total = strokes.Sum(s => s.Count);
            var done = 0;
            foreach (var stroke in strokes)
            {
                done += stroke.Count;
                yield return (total, done, stroke);
            }
        }
    }
}

namespace Neosmartpen.Net.Protocol.v1
{
    public class PenCommV1 : PenComm
    {
        private readonly PenCommV1Callbacks _callbacks;

        /// <summary>
        /// The parser and storagePath arguments are ignored in this stub, whereas the SDK's handler
        /// decodes the pen's packets with its parser.
        /// </summary>
        public PenCommV1(PenCommV1Callbacks callbacks, object parser, string storagePath)
        {
            _callbacks = callbacks;
        }

        public bool ReqInputPassword(string password) => Request(p => p.InputPassword(this, password));
        public bool ReqAddUsingNote() => Request(p => p.ListenTo(null));
        public bool ReqAddUsingNote(int section, int owner) => Request(p => p.ListenTo(new[] { (section, owner, -1) }));
        public bool ReqAddUsingNote(int section, int owner, int note) => Request(p => p.ListenTo(new[] { (section, owner, note) }));
        public bool ReqAddUsingNote(int[] sections, int[] owners) => Request(p => p.ListenTo(sections.Select((s, i) => (s, owners[i], -1)).ToArray()));
        public bool ReqOfflineDataList() => Request(p => p.SendOfflineDataList(this));
        public bool ReqOfflineData(OfflineDataInfo note) => Request(p => p.SendOfflineData(this, note.Section, note.Owner, note.Note, note.Pages, false));
        public bool ReqSetupPenColor(int color) => Request(p => p.Color = color);
        public bool ReqSetupPenAutoPowerOn(bool enable) => Request(p => p.AutoPowerOn = enable);
        public bool ReqPenStatus() => Request(p => OnStatus(p));

        internal override void OnConnected(StandInPen pen) => _callbacks.onConnected(this, pen.MaxForce, pen.FirmwareVersion);
        internal override void OnPasswordRequest(int retryCount, int resetCount) => _callbacks.onPenPasswordRequest(this, retryCount, resetCount);
        internal override void OnAuthenticated() => _callbacks.onPenAuthenticated(this);
        internal override void OnDot(Dot dot) => _callbacks.onReceiveDot(this, dot);

        /// <summary>
        /// The time offset, acceleration, hover, beep, shutdown time and sensitivity are fixed
        /// values here instead of what the pen reports, as the SDK passes them.
        /// </summary>
        internal override void OnStatus(StandInPen pen) => _callbacks.onReceivedPenStatus(this, 0, pen.Clock, pen.MaxForce, pen.Battery,
            pen.UsedMemory, pen.Color, pen.AutoPowerOn, false, false, true, 10, 0, pen.Name);

        internal override void OnBatteryAlarm(int battery)
        {
            // V1 pens have no battery alarm.
        }

        internal override void OnOfflineDataList(OfflineDataInfo[] notes) => _callbacks.onOfflineDataList(this, notes);

        internal override void OnOfflineData(List<Stroke> strokes)
        {
            _callbacks.onStartOfflineDownload(this);
            foreach (var (total, done, stroke) in Progress(strokes))
            {
                _callbacks.onUpdateOfflineDownload(this, total, done);
                _callbacks.onReceiveOfflineStrokes(this, new[] { stroke });
            }

            _callbacks.onFinishedOfflineDownload(this, true);
        }

        internal override void OnDisconnected() => _callbacks.onDisconnected(this);
    }
}

namespace Neosmartpen.Net.Protocol.v2
{
    public class PenCommV2 : PenComm
    {
        public enum UsbMode
        {
            Disk
        }

        public enum DataTransmissionType
        {
            Event
        }

        private readonly PenCommV2Callbacks _callbacks;

        public PenCommV2(PenCommV2Callbacks callbacks, object parser)
        {
            _callbacks = callbacks;
        }

        public bool ReqInputPassword(string password) => Request(p => p.InputPassword(this, password));
        public bool ReqAddUsingNote() => Request(p => p.ListenTo(null));
        public bool ReqAddUsingNote(int section, int owner, int[] notes) =>
            Request(p => p.ListenTo(notes == null ? new[] { (section, owner, -1) } : notes.Select(n => (section, owner, n)).ToArray()));
        public bool ReqAddUsingNote(int[] sections, int[] owners) => Request(p => p.ListenTo(sections.Select((s, i) => (s, owners[i], -1)).ToArray()));
        /// <summary>
        /// Section and owner are ignored in this stub, so every stored note is listed, whereas in
        /// the SDK they select the notes the pen lists.
        /// </summary>
        public bool ReqOfflineDataList(int section, int owner) => Request(p => p.SendOfflineDataList(this));
        /// <summary>
        /// Nothing reaches the pen in this stub: it only reports whether a pen is bound, whereas
        /// the SDK sends the setting.
        /// </summary>
        public bool ReqSetupOfflineData(bool enable) => Alive;
        public bool ReqOfflineData(int section, int owner, int note, bool deleteOnFinished, int[] pages) =>
            Request(p => p.SendOfflineData(this, section, owner, note, pages, deleteOnFinished));
        public bool ReqSetupPenColor(int color) => Request(p => p.Color = color);
        public bool ReqSetupPenAutoPowerOn(bool enable) => Request(p => p.AutoPowerOn = enable);
        /// <summary>
        /// Likewise sends nothing to the pen.
        /// </summary>
        public bool ReqSetupDownSampling(bool enable) => Alive;
        public bool ReqPenStatus() => Request(p => OnStatus(p));

        /// <summary>
        /// The protocol version is fixed and the sub-name repeats the pen's name, whereas the SDK
        /// passes what the pen reports.
        /// </summary>
        internal override void OnConnected(StandInPen pen) =>
            _callbacks.onConnected(this, pen.Address, pen.Name, pen.FirmwareVersion, "2.18", pen.Name, pen.MaxForce);
        internal override void OnPasswordRequest(int retryCount, int resetCount) => _callbacks.onPenPasswordRequest(this, retryCount, resetCount);
        internal override void OnAuthenticated() => _callbacks.onPenAuthenticated(this);
        internal override void OnDot(Dot dot) => _callbacks.onReceiveDot(this, dot, null);

        /// <summary>
        /// As in V1, most settings here are fixed values rather than the pen's reported state.
        /// </summary>
        internal override void OnStatus(StandInPen pen) => _callbacks.onReceivePenStatus(this, pen.Password != null, StandInPen.ResetCount,
            pen.RetryCount, pen.Clock, 10, pen.MaxForce, pen.Battery, pen.UsedMemory, true, pen.AutoPowerOn, false, false, true, 0,
            UsbMode.Disk, false, pen.Name, DataTransmissionType.Event);

        internal override void OnBatteryAlarm(int battery) => _callbacks.onReceiveBatteryAlarm(this, battery);
        internal override void OnOfflineDataList(OfflineDataInfo[] notes) => _callbacks.onReceiveOfflineDataList(this, notes);

        internal override void OnOfflineData(List<Stroke> strokes)
        {
            _callbacks.onStartOfflineDownload(this);
            foreach (var (total, done, stroke) in Progress(strokes))
            {
                _callbacks.onReceiveOfflineStrokes(this, total, done, new[] { stroke });
            }

            _callbacks.onFinishedOfflineDownload(this, true);
        }

        internal override void OnDisconnected() => _callbacks.onDisconnected(this);
    }
}
