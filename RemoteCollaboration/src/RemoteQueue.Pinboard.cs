using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RemoteCollaboration.CollaborationSchema;

namespace RemoteCollaboration
{
    /// <summary>
    /// The connection state of a remote session.
    /// </summary>
    public enum RemoteSessionConnectionStatus
    {
        Connecting,
        Connected,
        Disconnected
    }

    /// <summary>
    /// The document's name and access as the server keeps them.
    /// </summary>
    public class DocumentMetadata
    {
        public string DocumentName { get; set; }

        public bool IsReadOnly { get; set; }
    }

    /// <summary>
    /// A change message being sent: its action and item id.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string action, string id)
        {
            Action = action;
            Id = id;
        }

        public string Action { get; private set; }

        public string Id { get; private set; }
    }

    /// <summary>
    /// The queue's session state and progress, as Pinboard follows it: replay of the document's messages,
    /// uploads, the unsent count, the connection state and errors.
    /// </summary>
    public partial class RemoteQueue
    {
        private RemoteSessionConnectionStatus _connectionStatus = RemoteSessionConnectionStatus.Connecting;

        /// <summary>
        /// Raised before the document's earlier messages are read; the count is not known beforehand (null).
        /// </summary>
        public event EventHandler<ulong?> ReplayStarted;

        public event EventHandler ReplayComplete;

        public event EventHandler<Exception> ErrorOccured;

        public event EventHandler<Exception> ParsingErrorOccured;

        public event EventHandler<MessageEventArgs> UploadStarted;

        public event EventHandler<MessageEventArgs> UploadCompleted;

        public event EventHandler<RemoteSessionConnectionStatus> ConnectionStatusChanged;

        public event EventHandler<UnsentCountEventArgs> UnsentCountChanged;

        /// <summary>
        /// A queue is made only for a configured server (the constructor refuses otherwise), so it can be used.
        /// </summary>
        public bool Enabled => _messagesAddress != null;

        public DocumentMetadata DocumentMetadata { get; set; } = new DocumentMetadata();

        public bool IsReadOnly => DocumentMetadata.IsReadOnly;

        public RemoteSessionConnectionStatus ConnectionStatus => _connectionStatus;

        private long _receivedBytes;

        /// <summary>
        /// The messages read from the server so far, this client's own included.
        /// </summary>
        public int ReceivedMessagesCount => _received;

        /// <summary>
        /// The bytes of the messages read from the server so far.
        /// </summary>
        public long ReceivedBytes => Interlocked.Read(ref _receivedBytes);

        /// <summary>
        /// Sends the item's update once its definition is made; updates are queued in the order they are made.
        /// </summary>
        public Task SendUpdate(Task<ModelDefinition> item)
        {
            return item.ContinueWith(t => SendUpdate(t.Result), TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        private void SetConnectionStatus(RemoteSessionConnectionStatus status)
        {
            if (_connectionStatus == status)
            {
                return;
            }
            _connectionStatus = status;
            ConnectionStatusChanged?.Invoke(this, status);
        }

        /// <summary>
        /// A server that cannot be reached, fails or does not answer in time shows only in the connection status
        /// (the queue keeps trying); any other failure is an error (ErrorOccured).
        /// </summary>
        private void OnConnectionFailed(Exception e)
        {
            if (!(e is HttpRequestException || e is TaskCanceledException))
            {
                ErrorOccured?.Invoke(this, e);
            }
            SetConnectionStatus(RemoteSessionConnectionStatus.Disconnected);
        }

        private void OnUploadStarted(JObject message)
        {
            UploadStarted?.Invoke(this, new MessageEventArgs((string)message["Action"], (string)message["Id"]));
        }

        private void OnUploadCompleted(JObject message)
        {
            UploadCompleted?.Invoke(this, new MessageEventArgs((string)message["Action"], (string)message["Id"]));
            SetConnectionStatus(RemoteSessionConnectionStatus.Connected);
            OnUnsentCountChanged();
        }

        private void OnUnsentCountChanged()
        {
            UnsentCountChanged?.Invoke(this, new UnsentCountEventArgs(UnsentCount));
        }

        public class UnsentCountEventArgs : EventArgs
        {
            public UnsentCountEventArgs(int count)
            {
                Count = count;
            }

            public int Count { get; private set; }
        }
    }
}
