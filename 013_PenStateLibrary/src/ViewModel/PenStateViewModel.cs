/*
 * Holds the bindable state of a single pen: its name, id, serial and type, connection and pairing
 * flags, battery level and alarms, and stroke and page-decoding counters. Most setters skip
 * unchanged values. PenId, PenSerial, IsBluetoothDevice, PenType, PenRemainingBatteryCapacity,
 * LastPage, TotalPageDecodingErrorCnt and LastTrackingEventTimeStamp notify on every assignment,
 * even an equal one. The two battery flags also raise BatteryWarning or BatteryCritical with this
 * instance when they turn on, so listeners can react to alarms without watching property changes.
 */
using System;
using InputFramework.MultiUserControls.Utilities;

namespace PenStateLibrary.ViewModel
{
    public class PenStateViewModel : BindableObject
    {
        /// <summary>
        /// Display name used until a caller assigns one.
        /// </summary>
        private string _penName = "Pen";

        public string PenName
        {
            get
            {
                return _penName;
            }
            set
            {
                if (_penName == value)
                    return;

                _penName = value;
                OnPropertyChanged(nameof(PenName));
            }
        }


        private long _penId;

        public long PenId
        {
            get
            {
                return _penId;
            }
            set
            {
                _penId = value;
                OnPropertyChanged(nameof(PenId));
            }
        }

        private string _penSerial = "";

        public string PenSerial
        {
            get
            {
                return _penSerial;
            }
            set
            {
                _penSerial = value;
                OnPropertyChanged(nameof(PenSerial));
            }
        }

        /// <summary>
        /// Defaults to true; the pairing view model also sets it explicitly for scanned devices.
        /// </summary>
        private bool _isBluetoothDevice = true;

        public bool IsBluetoothDevice
        {
            get { return _isBluetoothDevice; }
            set
            {
                _isBluetoothDevice = value;
                OnPropertyChanged(nameof(IsBluetoothDevice));
            }
        }

        private string _penType = "";

        public string PenType
        {
            get
            {
                return _penType;
            }
            set
            {
                _penType = value; 
                OnPropertyChanged(nameof(PenType));
            }
        }

        private bool _penActive;

        public bool PenActive
        {
            get
            {
                return _penActive;
            }
            set
            {
                // SollaTroStateAdapter toggles this on pen-down and pen-up dots, and the guard
                // keeps repeated equal values from re-notifying.
                if (_penActive == value)
                    return;
                _penActive = value;
                OnPropertyChanged(nameof(PenActive));
            }
        }

        /// <summary>
        /// Raised with the pen itself, only from the battery flag setters below, and only on a
        /// false-to-true change.
        /// </summary>
        public event StateViewModel.PenEventDelegate BatteryWarning;
        public event StateViewModel.PenEventDelegate BatteryCritical;

        private bool _penConnected;

        public bool PenConnected
        {
            get
            {
                return _penConnected;
            }
            set
            {
                if (_penConnected == value)
                    return;
                _penConnected = value;
                OnPropertyChanged(nameof(PenConnected));
            }
        }

        /// <summary>
        /// PenCanBePaired and PenIsPairing are flipped together by PenPairingViewModel: both change
        /// before pairing and are reversed if pairing fails.
        /// </summary>
        private bool _penCanBePaired;

        public bool PenCanBePaired
        {
            get
            {
                return _penCanBePaired;
            }
            set
            {
                if (_penCanBePaired == value)
                    return;
                _penCanBePaired = value;
                OnPropertyChanged(nameof(PenCanBePaired));
            }
        }

        private bool _penIsPairing;

        public bool PenIsPairing
        {
            get
            {
                return _penIsPairing;
            }
            set
            {
                if (_penIsPairing == value)
                    return;
                _penIsPairing = value;
                OnPropertyChanged(nameof(PenIsPairing));
            }
        }

        private bool _penBatteryWarning;

        public bool PenBatteryWarning
        {
            get
            {
                return _penBatteryWarning;
            }
            set
            {
                if (_penBatteryWarning == value)
                    return;
                _penBatteryWarning = value;
                OnPropertyChanged(nameof(PenBatteryWarning));
                // Fires only on the rising edge. Assigning true while the flag is already true
                // returns early above, so a repeated alarm raises no second event unless the flag
                // is first set back to false.
                if (_penBatteryWarning)
                    BatteryWarning?.Invoke(this);
            }
        }

        private bool _penBatteryCritical;

        public bool PenBatteryCritical
        {
            get
            {
                return _penBatteryCritical;
            }
            set
            {
                if (_penBatteryCritical == value)
                    return;
                _penBatteryCritical = value;
                OnPropertyChanged(nameof(PenBatteryCritical));
                // Follows the same rising-edge rule as the warning flag. The critical and warning
                // flags are independent, so a pen can have both set.
                if (_penBatteryCritical)
                    BatteryCritical?.Invoke(this);
            }
        }

        /// <summary>
        /// Starts at 100 so a new pen shows a full battery until a status reply or an alarm reports
        /// the real level.
        /// </summary>
        private int _penRemainingBatteryCapacity = 100;

        public int PenRemainingBatteryCapacity
        {
            get
            {
                return _penRemainingBatteryCapacity;
            }
            set
            {
                // No range check: the value is stored as given.
                _penRemainingBatteryCapacity = value;
                OnPropertyChanged(nameof(PenRemainingBatteryCapacity));
            }
        }

        private bool _isInEditingMode;

        public bool IsInEditingMode
        {
            get
            {
                return _isInEditingMode;
            }
            set
            {
                if (_isInEditingMode == value)
                    return;
                _isInEditingMode = value;
                OnPropertyChanged(nameof(IsInEditingMode));
            }
        }

        private long _strokeEventCnt;
        public long StrokeEventCnt
        {
            get
            {
                return _strokeEventCnt;
            }
            set
            {
                if (_strokeEventCnt == value)
                    return;
                _strokeEventCnt = value;
                OnPropertyChanged(nameof(StrokeEventCnt));
            }
        }

        /// <summary>
        /// Backs TotalPageDecodingErrorCnt further down, not DecodeFailedCnt; unlike that counter,
        /// its setter has no equality check.
        /// </summary>
        private long _totalPageDecodingErrorCnt;
        private long _decodeFailedCnt;
        public long DecodeFailedCnt
        {
            get
            {
                return _decodeFailedCnt;
            }
            set
            {
                if (_decodeFailedCnt == value)
                    return;
                _decodeFailedCnt = value;
                OnPropertyChanged(nameof(DecodeFailedCnt));
            }
        }

        /// <summary>
        /// Empty rather than null by default, so bindings show nothing until a page is recorded.
        /// </summary>
        private string _lastPage = "";
        public string LastPage
        {
            get
            {
                return _lastPage;
            }
            set
            {
                _lastPage = value;
                OnPropertyChanged(nameof(LastPage));

            }
        }

        private long _nonEvmetixPaperCnt;
        public long NonEvmetixPaperCnt
        {
            get
            {
                return _nonEvmetixPaperCnt;
            }
            set
            {
                if (_nonEvmetixPaperCnt == value)
                    return;
                _nonEvmetixPaperCnt = value;
                OnPropertyChanged(nameof(NonEvmetixPaperCnt));
            }
        }

        public long TotalPageDecodingErrorCnt
        {
            get
            {
                return _totalPageDecodingErrorCnt;
            }
            set
            {
                _totalPageDecodingErrorCnt = value;
                OnPropertyChanged(nameof(TotalPageDecodingErrorCnt));
            }
        }

        /// <summary>
        /// Initialised to construction time, so a freshly created pen reads as just tracked rather
        /// than never tracked.
        /// </summary>
        private DateTime _lastTrackingEventTimestamp = DateTime.Now;

        public DateTime LastTrackingEventTimeStamp
        {
            get
            {
                return _lastTrackingEventTimestamp;
            }
            set
            {
                _lastTrackingEventTimestamp = value;
                OnPropertyChanged(nameof(LastTrackingEventTimeStamp));
            }
        }

        /// <summary>
        /// Plain auto-property: changes raise no notification, so bound views won't see updates to
        /// it.
        /// </summary>
        public bool SegmentLockedFlag { get; set; }
    }
}
