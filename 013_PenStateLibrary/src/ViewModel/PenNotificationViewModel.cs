/*
 * Holds one pen notification for data binding: a pen's name, serial, numeric id, battery level
 * text and message, plus two flags that mark it as a decode or a battery notification. Every
 * setter returns early when the new value equals the current one, so OnPropertyChanged fires only
 * on real changes. IsSimilar lets callers compare two notifications by content rather than by
 * reference.
 */
using InputFramework.MultiUserControls.Utilities;

namespace PenStateLibrary.ViewModel
{
    public class PenNotificationViewModel : BindableObject
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Kept as text rather than a number, so whatever formatting the caller chooses is shown as
        /// given.
        /// </summary>
        private string _batteryLevel;
        public string BatteryLevel
        {
            get { return _batteryLevel; }
            set
            {
                if (_batteryLevel == value)
                    return;
                _batteryLevel = value;
                OnPropertyChanged(nameof(BatteryLevel));
            }
        }

        private string _serial;
        public string Serial
        {
            get { return _serial; }
            set
            {
                if (_serial == value)
                    return;
                _serial = value;
                OnPropertyChanged(nameof(Serial));
            }
        }

        private int _id;
        public int Id
        {
            get { return _id; }
            set
            {
                if (_id == value)
                    return;
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        private string _message;
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (_message == value)
                    return;
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        private bool _isDecodeNotification;
        public bool IsDecodeNotification
        {
            get
            {
                return _isDecodeNotification;
            }
            set
            {
                if (_isDecodeNotification == value)
                    return;
                _isDecodeNotification = value;
                OnPropertyChanged(nameof(IsDecodeNotification));
            }
        }

        private bool _isBatteryNotification;
        public bool IsBatteryNotification
        {
            get
            {
                return _isBatteryNotification;
            }
            set
            {
                if (_isBatteryNotification == value)
                    return;
                _isBatteryNotification = value;
                OnPropertyChanged(nameof(IsBatteryNotification));
            }
        }

        /// <summary>
        /// Compares the two flags, Name, Message and Serial, and ignores Id and BatteryLevel. Two
        /// battery notifications for the same pen that differ only in level text therefore count as
        /// similar. Strings compare with ==, which is ordinal and case-sensitive and treats two
        /// nulls as equal. other must not be null, since its members are read directly.
        /// </summary>
        public bool IsSimilar(PenNotificationViewModel other)
        {
            return (IsBatteryNotification == other.IsBatteryNotification) &&
                    (IsDecodeNotification == other.IsDecodeNotification) &&
                    (Name == other.Name) &&
                    (Message == other.Message) &&
                    (Serial == other.Serial);
        }
    }
}
