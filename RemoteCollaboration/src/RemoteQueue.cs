using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RemoteCollaboration.CollaborationSchema;

namespace RemoteCollaboration
{
    /// <summary>
    /// The change messages of one shared document, exchanged with the collaboration server
    /// configured in RemoteConfiguration. Sent changes are queued and posted in order, one at a
    /// time (POST &lt;server&gt;/documents/&lt;document id&gt;/messages); a failed post stays at the head
    /// of the queue and is tried again. After StartAsync the document's messages are read
    /// (GET &lt;server&gt;/documents/&lt;document id&gt;/messages?from=&lt;index&gt;, a JSON array), first all
    /// earlier ones, then the new ones every PollInterval, and each message another client sent
    /// raises ItemAdded, ItemUpdated or ItemDeleted (on a worker thread).
    /// A message is the JSON object { Sender, MessageId (so the server keeps a retried post once),
    /// Action ("Add", "Update", "Delete"), Type (the
    /// definition's class: its name in RemoteCollaboration.CollaborationSchema, else its full name and its
    /// assembly's name, e.g. "FlowInterop.FlowItemConnectionDefinition, Pinboard"),
    /// Id, Item (the definition) }.
    /// </summary>
    public partial class RemoteQueue : IDisposable
    {
        public static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(500);

        private const string SchemaNamespace = "RemoteCollaboration.CollaborationSchema.";

        private static readonly ConcurrentDictionary<string, Type> DefinitionTypes = new ConcurrentDictionary<string, Type>();

        private readonly string _sender = Guid.NewGuid().ToString("N");
        private readonly Uri _messagesAddress;
        private readonly HttpClient _httpClient = new HttpClient();
        private readonly Queue<JObject> _unsent = new Queue<JObject>();
        private readonly SemaphoreSlim _sendSignal = new SemaphoreSlim(0);
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private int _received;
        private int _inNetwork;

        /// <exception cref="InvalidOperationException">No collaboration server is configured.</exception>
        public RemoteQueue(string documentId)
        {
            DocumentId = documentId;
            using (var configuration = new RemoteConfiguration())
            {
                var server = configuration.CollaborationServer
                    ?? throw new InvalidOperationException("No collaboration server is configured (setting "
                        + RemoteConfiguration.CollaborationServerKey + " in " + RemoteConfiguration.ConfigFileName + ").");
                _messagesAddress = new Uri(server, "documents/" + Uri.EscapeDataString(documentId) + "/messages");
            }

            Task.Run(SendLoopAsync);
        }

        /// <summary>
        /// A queue that first sends the messages an earlier queue of the document left unsent
        /// (UnsentMessages), as this queue's own.
        /// </summary>
        public RemoteQueue(string documentId, IEnumerable<object> unsentMessages)
            : this(documentId)
        {
            foreach (JObject message in unsentMessages ?? Enumerable.Empty<object>())
            {
                message["Sender"] = _sender;
                lock (_unsent)
                {
                    _unsent.Enqueue(message);
                }
                _sendSignal.Release();
            }
        }

        public event EventHandler<ItemChangedEventArgs> ItemAdded;

        public event EventHandler<ItemChangedEventArgs> ItemUpdated;

        public event EventHandler<ItemDeletedEventArgs> ItemDeleted;

        public string DocumentId { get; }

        /// <summary>
        /// Messages queued and not yet accepted by the server.
        /// </summary>
        public int UnsentCount
        {
            get
            {
                lock (_unsent)
                {
                    return _unsent.Count;
                }
            }
        }

        /// <summary>
        /// Of the unsent messages, those posted and not yet answered by the server.
        /// </summary>
        public int NetworkQueueCount
        {
            get
            {
                lock (_unsent)
                {
                    return _inNetwork;
                }
            }
        }

        /// <summary>
        /// A copy of the messages not yet accepted by the server, oldest first.
        /// </summary>
        public List<object> UnsentMessages
        {
            get
            {
                lock (_unsent)
                {
                    return _unsent.Cast<object>().ToList();
                }
            }
        }

        /// <summary>
        /// Sends a new item; index and layer (when given) tell where the receivers insert it.
        /// </summary>
        public void SendAdd(ModelDefinition item, int? index = null, int? layer = null)
        {
            Enqueue("Add", item.Id, item, index, layer);
        }

        public void SendUpdate(ModelDefinition item)
        {
            Enqueue("Update", item.Id, item);
        }

        public void SendDelete(Guid id)
        {
            Enqueue("Delete", id.ToSchemaIdString(), null);
        }

        /// <summary>
        /// Reads the messages the document already has (raising their events), then keeps reading
        /// new ones until the queue is disposed.
        /// </summary>
        /// <remarks>With startAsync the earlier messages are read in the background: the call returns at once
        /// and ReplayComplete (or, when reading fails, ConnectionStatusChanged to Disconnected) tells when they are read.</remarks>
        public async Task StartAsync(bool startAsync = false)
        {
            if (startAsync)
            {
                Task.Run(ReplayAndReceiveAsync);
                return;
            }

            ReplayStarted?.Invoke(this, null);
            await ReceiveAsync().ConfigureAwait(false);
            SetConnectionStatus(RemoteSessionConnectionStatus.Connected);
            ReplayComplete?.Invoke(this, EventArgs.Empty);
            Task.Run(ReceiveLoopAsync);
        }

        private async Task ReplayAndReceiveAsync()
        {
            try
            {
                await StartAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Trace.TraceWarning($"RemoteQueue: reading from {_messagesAddress} failed: {e.Message}");
                OnConnectionFailed(e);
            }
        }

        public void Dispose()
        {
            _stop.Cancel();
            _httpClient.Dispose();
        }

        private void Enqueue(string action, string id, ModelDefinition item, int? index = null, int? layer = null)
        {
            var message = new JObject
            {
                ["Sender"] = _sender,
                ["MessageId"] = Guid.NewGuid().ToString("N"),
                ["Action"] = action,
                ["Type"] = item == null ? null : item.GetType().Namespace + "." == SchemaNamespace ? item.GetType().Name : item.GetType().FullName + ", " + item.GetType().Assembly.GetName().Name,
                ["Id"] = id,
                ["Item"] = item == null ? null : JObject.FromObject(item),
                ["Index"] = index,
                ["Layer"] = layer
            };
            lock (_unsent)
            {
                _unsent.Enqueue(message);
            }
            _sendSignal.Release();
            OnUnsentCountChanged();
        }

        private async Task SendLoopAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    await _sendSignal.WaitAsync(_stop.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                JObject message;
                lock (_unsent)
                {
                    message = _unsent.Peek();
                    _inNetwork = 1;
                }

                try
                {
                    OnUploadStarted(message);
                    var stopwatch = Stopwatch.StartNew();
                    using (var content = new StringContent(message.ToString(Formatting.None), Encoding.UTF8, "application/json"))
                    using (var response = await _httpClient.PostAsync(_messagesAddress, content, _stop.Token).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                    }
                    RemoteQueueStatistics.Instance.AddMessage(stopwatch.Elapsed);
                    lock (_unsent)
                    {
                        _unsent.Dequeue();
                        _inNetwork = 0;
                    }
                    OnUploadCompleted(message);
                }
                catch (Exception e) when (!(e is OperationCanceledException) || !_stop.IsCancellationRequested)
                {
                    // The message stays at the head; the signal is given back so it is tried again.
                    Trace.TraceWarning($"RemoteQueue: sending to {_messagesAddress} failed: {e.Message}");
                    OnConnectionFailed(e);
                    lock (_unsent)
                    {
                        _inNetwork = 0;
                    }
                    _sendSignal.Release();
                    await Task.Delay(PollInterval).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        private async Task ReceiveLoopAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(PollInterval, _stop.Token).ConfigureAwait(false);
                    await ReceiveAsync().ConfigureAwait(false);
                    SetConnectionStatus(RemoteSessionConnectionStatus.Connected);
                }
                catch (OperationCanceledException) when (_stop.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception e)
                {
                    Trace.TraceWarning($"RemoteQueue: reading from {_messagesAddress} failed: {e.Message}");
                    OnConnectionFailed(e);
                }
            }
        }

        private async Task ReceiveAsync()
        {
            string json;
            using (var response = await _httpClient.GetAsync(_messagesAddress + "?from=" + _received, _stop.Token).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            Interlocked.Add(ref _receivedBytes, Encoding.UTF8.GetByteCount(json));

            foreach (JObject message in JArray.Parse(json))
            {
                _received++;
                if ((string)message["Sender"] == _sender)
                {
                    continue;
                }

                string action = (string)message["Action"];
                if (action == "Delete")
                {
                    ItemDeleted?.Invoke(this, new ItemDeletedEventArgs(((string)message["Id"]).ToGuidFromSchemaIdString()));
                    continue;
                }

                var type = GetDefinitionType((string)message["Type"]);
                ModelDefinition item;
                try
                {
                    item = (ModelDefinition)message["Item"].ToObject(type);
                }
                catch (JsonException e)
                {
                    ParsingErrorOccured?.Invoke(this, e);
                    continue;
                }
                var args = new ItemChangedEventArgs(item, (int?)message["Index"], (int?)message["Layer"]);
                if (action == "Add")
                {
                    ItemAdded?.Invoke(this, args);
                }
                else if (action == "Update")
                {
                    ItemUpdated?.Invoke(this, args);
                }
            }
        }

        /// <summary>
        /// The definition class a message names: a class of the schema namespace by its name, an app's own
        /// definition (e.g. Pinboard's FlowInterop) by its full name and assembly; else the base class.
        /// </summary>
        private static Type GetDefinitionType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return typeof(ModelDefinition);
            }
            if (DefinitionTypes.TryGetValue(name, out Type known))
            {
                return known;
            }

            // Type.GetType loads the named assembly when needed (Mono's AppDomain.GetAssemblies was seen to leave
            // out a loaded Pinboard.exe).
            Type type = typeof(ModelDefinition).Assembly.GetType(SchemaNamespace + name) ?? Type.GetType(name, false);
            if (type == null || !typeof(ModelDefinition).IsAssignableFrom(type))
            {
                return typeof(ModelDefinition);
            }
            DefinitionTypes[name] = type;
            return type;
        }

        public class ItemChangedEventArgs : EventArgs
        {
            public ItemChangedEventArgs(ModelDefinition item, int? index = null, int? layer = null)
            {
                Item = item;
                Index = index;
                Layer = layer;
            }

            public ModelDefinition Item { get; }

            /// <summary>
            /// Where the sender inserted the item, when it said so.
            /// </summary>
            public int? Index { get; }

            /// <summary>
            /// The sender's layer of the item (e.g. background or foreground), when it said so.
            /// </summary>
            public int? Layer { get; }
        }

        public class ItemDeletedEventArgs : EventArgs
        {
            public ItemDeletedEventArgs(Guid id)
            {
                Id = id;
            }

            public Guid Id { get; }
        }
    }
}
