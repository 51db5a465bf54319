using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using RemoteCollaboration.ViewModel;

namespace RemoteCollaboration
{
    /// <summary>
    /// Makes the RemoteQueue of a shared document: a new document (CreateAsync) or an existing one (OpenAsync),
    /// and keeps what this client knows of each document's title and password. The collaboration server
    /// (see RemoteQueue) relays a document's messages; the document's id is made here.
    /// </summary>
    public class RemoteQueueFactory
    {
        private readonly ConcurrentDictionary<string, DocumentMetadata> _metadata = new ConcurrentDictionary<string, DocumentMetadata>();
        private readonly ConcurrentDictionary<string, string> _passwords = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// A new shared document with the title and password (null: none), and its queue.
        /// </summary>
        /// <exception cref="ConnectionException">No collaboration server is configured.</exception>
        public Task<RemoteQueue> CreateAsync(string password, string title)
        {
            var documentId = Guid.NewGuid().ToSchemaIdString();
            _metadata[documentId] = new DocumentMetadata { DocumentName = title };
            if (!string.IsNullOrEmpty(password))
            {
                _passwords[documentId] = password;
            }
            return Task.FromResult(CreateQueue(documentId));
        }

        /// <summary>
        /// The queue of an existing shared document.
        /// </summary>
        /// <exception cref="PasswordRequiredException">The document has a password and none was given.</exception>
        /// <exception cref="InvalidPasswordException">The password is wrong.</exception>
        public async Task<RemoteQueue> OpenAsync(string documentId, string password)
        {
            await AuthorizeDocumentAsync(documentId, password).ConfigureAwait(false);
            return CreateQueue(documentId);
        }

        /// <summary>
        /// Whether opening the document needs a password: it has one, or the configuration requires passwords.
        /// </summary>
        public Task<bool> IsPasswordRequired(string documentId)
        {
            using (var configuration = new RemoteConfiguration())
            {
                return Task.FromResult(_passwords.ContainsKey(documentId) || configuration.DocumentPasswordRequired);
            }
        }

        /// <exception cref="PasswordRequiredException">The document has a password and none was given.</exception>
        /// <exception cref="InvalidPasswordException">The password is wrong.</exception>
        public Task AuthorizeDocumentAsync(string documentId, string password)
        {
            if (_passwords.TryGetValue(documentId, out var expected))
            {
                if (string.IsNullOrEmpty(password))
                {
                    throw new PasswordRequiredException();
                }
                if (password != expected)
                {
                    throw new InvalidPasswordException();
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sets the document's password (empty: removes it) when the current one is given; true when changed.
        /// </summary>
        public async Task<bool> ChangePasswordAsync(string documentId, string newPassword, string currentPassword)
        {
            await AuthorizeDocumentAsync(documentId, currentPassword).ConfigureAwait(false);
            if (string.IsNullOrEmpty(newPassword))
            {
                _passwords.TryRemove(documentId, out _);
            }
            else
            {
                _passwords[documentId] = newPassword;
            }
            return true;
        }

        /// <summary>
        /// Renames the document and returns the title it now has.
        /// </summary>
        public async Task<string> ChangeTitleAsync(string documentId, string title, string password)
        {
            await AuthorizeDocumentAsync(documentId, password).ConfigureAwait(false);
            _metadata.GetOrAdd(documentId, _ => new DocumentMetadata()).DocumentName = title;
            return title;
        }

        /// <summary>
        /// Checks that a collaboration server is configured for this client.
        /// </summary>
        /// <exception cref="ConnectionException">No collaboration server is configured.</exception>
        public Task CheckClientVersionAsync()
        {
            using (var configuration = new RemoteConfiguration())
            {
                if (configuration.CollaborationServer == null)
                {
                    throw new ConnectionException("No collaboration server is configured.");
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Whether a document id can be opened: not an id, needs a password, or can be opened.
        /// </summary>
        public async Task<OpenOnlineDocumentViewModel.CanOpenDocumentResult> CheckCanOpenDocument(string documentId)
        {
            if (string.IsNullOrWhiteSpace(documentId) || documentId.Trim().Length != Guid.Empty.ToSchemaIdString().Length)
            {
                return OpenOnlineDocumentViewModel.CanOpenDocumentResult.InvalidDocumentId;
            }
            return await IsPasswordRequired(documentId.Trim()).ConfigureAwait(false)
                ? OpenOnlineDocumentViewModel.CanOpenDocumentResult.PasswordRequired
                : OpenOnlineDocumentViewModel.CanOpenDocumentResult.CanOpen;
        }

        private RemoteQueue CreateQueue(string documentId)
        {
            try
            {
                return new RemoteQueue(documentId) { DocumentMetadata = _metadata.GetOrAdd(documentId, _ => new DocumentMetadata()) };
            }
            catch (InvalidOperationException e)
            {
                throw new ConnectionException(e.Message);
            }
        }
    }

    /// <summary>
    /// Where a shared document's images are stored, and how the document is authorized before each upload.
    /// </summary>
    public class RemoteStorage
    {
        public RemoteStorage(string documentId, Func<Task> authorizeAsync)
        {
            DocumentId = documentId;
            AuthorizeAsync = authorizeAsync;
        }

        public string DocumentId { get; private set; }

        public Func<Task> AuthorizeAsync { get; private set; }
    }

    public class RemoteStorageFactory
    {
        public RemoteStorage CreateRemoteStorage(string documentId, Func<Task> authorizeAsync)
        {
            return new RemoteStorage(documentId, authorizeAsync);
        }
    }

    /// <summary>
    /// The remote session's hook to renew the user's sign-in and authorize the open document again, set by the
    /// app's adapter while a document is shared.
    /// </summary>
    public class RemoteSessionFactory
    {
        public Func<Task> RefreshAuthTokenAndAutorizeDocumentAsync { get; set; }
    }
}
