using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using InputFramework.MultiUserControls.Utilities;
using Newtonsoft.Json.Linq;
using RemoteCollaboration.ViewModel;

namespace RemoteCollaboration
{
    /// <summary>
    /// Makes the RemoteQueue of a shared document: a new document (CreateAsync) or an existing one (OpenAsync).
    /// The collaboration server configured in RemoteConfiguration keeps each document's title and password
    /// (&lt;server&gt;/documents/&lt;document id&gt;) and checks the password before a document is opened; the
    /// document's id is made here, a nine-digit number as DocumentUrl takes it (flow://docs.example/&lt;id&gt;).
    /// A document is shared only by a client version the server accepts (CheckClientVersionAsync).
    /// </summary>
    public class RemoteQueueFactory
    {
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// A new shared document with the title and password (null: none), and its queue.
        /// </summary>
        /// <exception cref="ConnectionException">No collaboration server is configured or it cannot be reached.</exception>
        /// <exception cref="PasswordRequiredException">The configuration requires a password and none was given.</exception>
        /// <exception cref="InvalidVersionException">The server does not accept this client's version.</exception>
        public async Task<RemoteQueue> CreateAsync(string password, string title)
        {
            await CheckClientVersionAsync().ConfigureAwait(false);
            using (var configuration = new RemoteConfiguration())
            {
                if (configuration.DocumentPasswordRequired && string.IsNullOrEmpty(password))
                {
                    throw new PasswordRequiredException();
                }
            }

            var documentId = (BitConverter.ToUInt32(Guid.NewGuid().ToByteArray(), 0) % 1000000000).ToString("D9");
            using (await SendAsync(HttpMethod.Post, documentId, string.Empty, new JObject { ["Title"] = title, ["Password"] = password }).ConfigureAwait(false))
            {
            }
            return CreateQueue(documentId, new DocumentMetadata { DocumentName = title });
        }

        /// <summary>
        /// The queue of an existing shared document.
        /// </summary>
        /// <exception cref="InvalidPasswordException">The document has a password and none or a wrong one was given.</exception>
        public async Task<RemoteQueue> OpenAsync(string documentId, string password)
        {
            return CreateQueue(documentId, await AuthorizeAsync(documentId, password).ConfigureAwait(false));
        }

        /// <summary>
        /// Whether opening the document needs a password: it has one, or the configuration requires passwords.
        /// A document the server does not know has none.
        /// </summary>
        public async Task<bool> IsPasswordRequired(string documentId)
        {
            using (var configuration = new RemoteConfiguration())
            {
                if (configuration.DocumentPasswordRequired)
                {
                    return true;
                }
            }
            using (var response = await SendAsync(HttpMethod.Get, documentId, string.Empty, null, HttpStatusCode.NotFound).ConfigureAwait(false))
            {
                return response.StatusCode != HttpStatusCode.NotFound
                    && (bool)JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false))["PasswordRequired"];
            }
        }

        /// <exception cref="InvalidPasswordException">The document has a password and none or a wrong one was given.</exception>
        public Task AuthorizeDocumentAsync(string documentId, string password)
        {
            return AuthorizeAsync(documentId, password);
        }

        /// <summary>
        /// Sets the document's password (empty: removes it) when the current one is given; true when changed,
        /// false when the server refused the current password.
        /// </summary>
        public async Task<bool> ChangePasswordAsync(string documentId, string newPassword, string currentPassword)
        {
            using (var response = await SendAsync(HttpMethod.Put, documentId, "/password",
                new JObject { ["Password"] = string.IsNullOrEmpty(newPassword) ? null : newPassword, ["CurrentPassword"] = currentPassword },
                HttpStatusCode.Forbidden).ConfigureAwait(false))
            {
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Renames the document and returns the title it now has.
        /// </summary>
        public async Task<string> ChangeTitleAsync(string documentId, string title, string password)
        {
            using (var response = await SendAsync(HttpMethod.Put, documentId, "/title", new JObject { ["Title"] = title, ["Password"] = password }).ConfigureAwait(false))
            {
                return (string)JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false))["DocumentName"];
            }
        }

        /// <summary>
        /// Asks the collaboration server (&lt;server&gt;/version, {MinimumClientVersion}) for the lowest client
        /// version it accepts and compares this client's version: the entry assembly's, else this library's.
        /// </summary>
        /// <exception cref="ConnectionException">No collaboration server is configured, it cannot be reached or it fails.</exception>
        /// <exception cref="InvalidVersionException">This client is older than the server accepts.</exception>
        public async Task CheckClientVersionAsync()
        {
            Version minimum;
            using (var response = await SendAsync(HttpMethod.Get, new Uri(GetDocumentsAddress(), "../version"), null).ConfigureAwait(false))
            {
                minimum = Version.Parse((string)JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false))["MinimumClientVersion"]);
            }

            Version own = (Assembly.GetEntryAssembly() ?? typeof(RemoteQueueFactory).Assembly).GetName().Version;
            if (own < minimum)
            {
                throw new InvalidVersionException($"This version ({own}) can no longer share documents online: the server needs version {minimum} or later. Please upgrade the app.");
            }
        }

        /// <summary>
        /// Whether a document id can be opened: not an id, needs a password, or can be opened.
        /// </summary>
        public async Task<OpenOnlineDocumentViewModel.CanOpenDocumentResult> CheckCanOpenDocument(string documentId)
        {
            if (string.IsNullOrWhiteSpace(documentId) || !DocumentUrl.IsValidDocumentId(documentId.Trim()))
            {
                return OpenOnlineDocumentViewModel.CanOpenDocumentResult.InvalidDocumentId;
            }
            return await IsPasswordRequired(documentId.Trim()).ConfigureAwait(false)
                ? OpenOnlineDocumentViewModel.CanOpenDocumentResult.PasswordRequired
                : OpenOnlineDocumentViewModel.CanOpenDocumentResult.CanOpen;
        }

        /// <summary>
        /// Has the server check the password and answers the document's metadata.
        /// </summary>
        private static async Task<DocumentMetadata> AuthorizeAsync(string documentId, string password)
        {
            using (var response = await SendAsync(HttpMethod.Post, documentId, "/authorize", new JObject { ["Password"] = password }).ConfigureAwait(false))
            {
                return JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false)).ToObject<DocumentMetadata>();
            }
        }

        /// <summary>
        /// Sends a request about the document; the server's refusals become this library's exceptions.
        /// </summary>
        /// <exception cref="ConnectionException">No collaboration server is configured, it cannot be reached or it fails.</exception>
        /// <exception cref="InvalidPasswordException">The server answered 401 (the document has a password and none was
        /// given) or 403 (the password is wrong): the open loop of the apps asks the user for the password on it.</exception>
        private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string documentId, string path, JObject body, HttpStatusCode? accepted = null)
        {
            return await SendAsync(method, new Uri(GetDocumentsAddress(), Uri.EscapeDataString(documentId) + path), body, accepted).ConfigureAwait(false);
        }

        private static async Task<HttpResponseMessage> SendAsync(HttpMethod method, Uri address, JObject body, HttpStatusCode? accepted = null)
        {
            var request = new HttpRequestMessage(method, address);
            if (body != null)
            {
                request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
            }

            HttpResponseMessage response;
            try
            {
                response = await HttpClient.SendAsync(request).ConfigureAwait(false);
            }
            catch (HttpRequestException e)
            {
                throw new ConnectionException(e.Message);
            }

            if (response.IsSuccessStatusCode || response.StatusCode == accepted)
            {
                return response;
            }
            response.Dispose();
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    throw new InvalidPasswordException();
                default:
                    throw new ConnectionException($"The collaboration server answered {(int)response.StatusCode} {response.ReasonPhrase}.");
            }
        }

        /// <exception cref="ConnectionException">No collaboration server is configured.</exception>
        private static Uri GetDocumentsAddress()
        {
            using (var configuration = new RemoteConfiguration())
            {
                return new Uri(configuration.CollaborationServer ?? throw new ConnectionException("No collaboration server is configured."), "documents/");
            }
        }

        private static RemoteQueue CreateQueue(string documentId, DocumentMetadata metadata)
        {
            try
            {
                return new RemoteQueue(documentId) { DocumentMetadata = metadata };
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
