/*
 * Turns a RemoteQueue's connection status and unsent-change count into one of five statuses and a
 * localized text for the status icon. The constructor subscribes to three queue events. Each event
 * recomputes the status and raises PropertyChanged for both Status and StatusString. Dispose
 * removes the three handlers, which stops the updates.
 */
using System;
using System.ComponentModel;
using InputFramework.MultiUserControls.Resources.i18n;

namespace RemoteCollaboration.ViewModel
{
    /// <summary>
    /// The state of a shared document's queue for the status icon: connecting, connected, uploading, disconnected
    /// or reconnecting (disconnected with changes waiting), with a text.
    /// </summary>
    public class RemoteQueueStatusViewModel : INotifyPropertyChanged, IDisposable
    {
        public enum QueueStatus
        {
            Connecting,
            Connected,
            Uploading,
            Disconnected,
            Reconnecting
        }

        private readonly RemoteQueue _queue;
        /// <summary>
        /// Starts as Connecting, but the constructor's Update call replaces it at once.
        /// </summary>
        private QueueStatus _status = QueueStatus.Connecting;

        public RemoteQueueStatusViewModel(RemoteQueue queue)
        {
            _queue = queue;
            _queue.ConnectionStatusChanged += OnChanged;
            _queue.UnsentCountChanged += OnChanged;
            _queue.UploadStarted += OnChanged;
            // Runs once here so Status reflects the queue's current state before any event fires.
            Update();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public QueueStatus Status
        {
            get { return _status; }
        }

        public string StatusString
        {
            get
            {
                switch (_status)
                {
                    case QueueStatus.Connected: return CommonTx.RemoteDocument_Status_Saved_online;
                    // The count is read from the queue when the text is requested, so it can
                    // differ from the count that chose the status.
                    case QueueStatus.Uploading: return string.Format(CommonTx.RemoteDocument_Status_Uploading__0__changes, _queue.UnsentCount);
                    case QueueStatus.Disconnected: return CommonTx.RemoteDocument_Status_Disconnected;
                    case QueueStatus.Reconnecting: return string.Format(CommonTx.RemoteDocument_Status_Reconnecting__0__changes_waiting, _queue.UnsentCount);
                    default: return CommonTx.RemoteDocument_Status_Connecting;
                }
            }
        }

        public void Dispose()
        {
            _queue.ConnectionStatusChanged -= OnChanged;
            _queue.UnsentCountChanged -= OnChanged;
            _queue.UploadStarted -= OnChanged;
        }

        /// <summary>
        /// Generic so that one handler fits all three events, whatever their argument type. The
        /// sender and argument are ignored.
        /// </summary>
        private void OnChanged<T>(object sender, T e)
        {
            Update();
        }

        private void Update()
        {
            // For example, Connected with 3 unsent gives Uploading, and Disconnected with 0 gives
            // Disconnected. Any other connection status gives Connecting, whatever the count.
            var unsent = _queue.UnsentCount > 0;
            switch (_queue.ConnectionStatus)
            {
                case RemoteSessionConnectionStatus.Connected:
                    _status = unsent ? QueueStatus.Uploading : QueueStatus.Connected;
                    break;
                case RemoteSessionConnectionStatus.Disconnected:
                    _status = unsent ? QueueStatus.Reconnecting : QueueStatus.Disconnected;
                    break;
                default:
                    _status = QueueStatus.Connecting;
                    break;
            }
            // Both properties are raised on every event, even when the status is unchanged,
            // because StatusString can change with the count alone.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusString)));
        }
    }
}
