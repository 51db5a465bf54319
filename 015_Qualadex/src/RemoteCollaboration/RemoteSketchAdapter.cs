using System;
using System.Collections.Generic;
using System.Linq;

namespace Qualadex
{
    /// <summary>
    /// Joins a session to a remote (online) document: the document id, the queue of changes not yet sent and the
    /// images still being uploaded. The collaboration server is reached through the RemoteCollaboration library;
    /// a reload hands the unsent messages and in-flight images to the new adapter so they are not lost.
    /// </summary>
    public class RemoteSketchAdapter : IDisposable
    {
        public RemoteSketchAdapter(string documentId, IEnumerable<Uri> inFlightImages = null, IEnumerable<object> unsentMessages = null)
        {
            this.RemoteQueue = new RemoteSketchQueue(documentId, unsentMessages);
            this.InFlightImages = new List<Uri>(inFlightImages ?? Enumerable.Empty<Uri>());
        }

        public RemoteSketchQueue RemoteQueue { get; private set; }

        /// <summary>
        /// True while the document is being opened from the server.
        /// </summary>
        public bool IsOpeningDocument { get; set; }

        /// <summary>
        /// True when the server reported changes this client cannot merge, so the document must be loaded again.
        /// </summary>
        public bool IsReloadRequired { get; set; }

        /// <summary>
        /// Images whose upload has started and not yet finished.
        /// </summary>
        public List<Uri> InFlightImages { get; }

        public void Dispose()
        {
            this.RemoteQueue = null;
            this.InFlightImages.Clear();
        }
    }

    /// <summary>
    /// The outgoing messages of a remote document that the server has not confirmed yet.
    /// </summary>
    public class RemoteSketchQueue
    {
        private readonly List<object> _unsent;

        public RemoteSketchQueue(string documentId, IEnumerable<object> unsentMessages)
        {
            this.DocumentId = documentId;
            _unsent = new List<object>(unsentMessages ?? Enumerable.Empty<object>());
        }

        public string DocumentId { get; }

        /// <summary>
        /// Messages not yet confirmed by the server (queued or in the network).
        /// </summary>
        public int UnsentCount
        {
            get { lock (_unsent) { return _unsent.Count; } }
        }

        /// <summary>
        /// Of the unsent messages, those handed to the network and waiting for the server's confirmation.
        /// </summary>
        public int NetworkQueueCount
        {
            get { lock (_unsent) { return this.InNetwork; } }
        }

        /// <summary>
        /// Set by the sender when it hands messages to the network or the server confirms them.
        /// </summary>
        public int InNetwork { get; set; }

        public List<object> UnsentMessages
        {
            get { lock (_unsent) { return _unsent.ToList(); } }
        }
    }
}
