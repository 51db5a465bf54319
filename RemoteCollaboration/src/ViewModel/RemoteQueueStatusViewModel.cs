using System;
using System.ComponentModel;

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
        private QueueStatus _status = QueueStatus.Connecting;

        public RemoteQueueStatusViewModel(RemoteQueue queue)
        {
            _queue = queue;
            _queue.ConnectionStatusChanged += OnChanged;
            _queue.UnsentCountChanged += OnChanged;
            _queue.UploadStarted += OnChanged;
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
                    case QueueStatus.Connected: return "Saved online";
                    case QueueStatus.Uploading: return $"Uploading {_queue.UnsentCount} change(s)";
                    case QueueStatus.Disconnected: return "Disconnected";
                    case QueueStatus.Reconnecting: return $"Reconnecting, {_queue.UnsentCount} change(s) waiting";
                    default: return "Connecting";
                }
            }
        }

        public void Dispose()
        {
            _queue.ConnectionStatusChanged -= OnChanged;
            _queue.UnsentCountChanged -= OnChanged;
            _queue.UploadStarted -= OnChanged;
        }

        private void OnChanged<T>(object sender, T e)
        {
            Update();
        }

        private void Update()
        {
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
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusString)));
        }
    }
}
