// Stand-in for the collaboration server (not rebuilt): an HTTP
// server on a free 127.0.0.1 port. It keeps each image put to /documents/<id>/images/<name> in
// memory (201 Created) and serves it back on GET (404 when unknown), and relays the change
// messages of a document among its clients: POST /documents/<id>/messages appends the body (one
// JSON message) to the document's list and applies it to the document's items (Add and Update
// keep the item, Delete drops it), GET /documents/<id>/messages?from=<index> answers the messages
// from that index on as a JSON array. Shared documents: POST /documents/<id> {Title, Password}
// creates one (409 when it exists), GET /documents/<id> answers {DocumentName, PasswordRequired}
// (404 when unknown), POST /documents/<id>/authorize {Password} checks the password (401 none
// given, 403 wrong; a document never created is open), PUT /documents/<id>/password {Password,
// CurrentPassword} and PUT /documents/<id>/title {Title, Password} change them.
// Files put into Files (e.g. the samples repository) are served on GET. GET /version
// answers {MinimumClientVersion}, the lowest client version the server accepts. A posted message
// whose MessageId the document already has (a client's retry after a lost answer) is acknowledged
// and not stored again. A request whose handling fails (e.g. a malformed message) is answered 500.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace CollaborationServer
{
    public class ImageStoreServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, byte[]> _images = new ConcurrentDictionary<string, byte[]>();
        private readonly ConcurrentDictionary<string, List<string>> _messages = new ConcurrentDictionary<string, List<string>>();
        private readonly ConcurrentDictionary<string, HashSet<string>> _messageIds = new ConcurrentDictionary<string, HashSet<string>>();
        private readonly ConcurrentDictionary<string, byte[]> _files = new ConcurrentDictionary<string, byte[]>();
        private readonly ConcurrentDictionary<string, Document> _documents = new ConcurrentDictionary<string, Document>();

        /// <summary>
        /// A server on the port (0: a free one), e.g. on the port of an earlier one to stand for a server that is back.
        /// </summary>
        public ImageStoreServer(int port = 0)
        {
            if (port == 0)
            {
                var freePort = new TcpListener(IPAddress.Loopback, 0);
                freePort.Start();
                port = ((IPEndPoint)freePort.LocalEndpoint).Port;
                freePort.Stop();
            }

            this.Address = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(this.Address);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        /// <summary>
        /// The server's base address, e.g. for the CollaborationServer setting.
        /// </summary>
        public string Address { get; }

        /// <summary>
        /// The images stored, by path (e.g. "/documents/d1/images/x.png").
        /// </summary>
        public ConcurrentDictionary<string, byte[]> Images
        {
            get
            {
                return _images;
            }
        }

        /// <summary>
        /// Published files served on GET by path, e.g. the samples repository "/samples/index.txt" and the
        /// sample documents it lists.
        /// </summary>
        public ConcurrentDictionary<string, byte[]> Files
        {
            get
            {
                return _files;
            }
        }

        /// <summary>
        /// The shared documents, by id: a document is made by POST /documents/&lt;id&gt; or by its first message.
        /// </summary>
        public ConcurrentDictionary<string, Document> Documents
        {
            get
            {
                return _documents;
            }
        }

        /// <summary>
        /// The lowest client version the server accepts (default: all).
        /// </summary>
        public Version MinimumClientVersion { get; set; } = new Version(0, 0);

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }

                // Each request is answered on its own, so one that stalls (a client gone mid-request) holds
                // up no other.
                Task.Run(() => this.ServeOneAsync(context));
            }
        }

        private async Task ServeOneAsync(HttpListenerContext context)
        {
            try
            {
                await HandleAsync(context.Request, context.Response);
            }
            catch (Exception e)
            {
                // A client that went away while it was answered (or a malformed request) ends only
                // its own request: the server goes on serving the others. The request is answered as
                // failed (500), so a client does not take a message the server did not keep as sent.
                System.Diagnostics.Trace.TraceWarning("CollaborationServer: " + e.Message);
                context.Response.StatusCode = 500;
            }
            finally
            {
                try
                {
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The client is gone already: there is nobody left to answer.
                }
            }
        }

        private async Task HandleAsync(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            string[] segments = path.Trim('/').Split('/');
            if (path.StartsWith("/documents/") && path.EndsWith("/messages"))
            {
                await RelayAsync(path, segments[1], request, response);
            }
            else if (segments[0] == "documents" && (segments.Length == 2 || (segments.Length == 3 && segments[2] != "images")))
            {
                await ServeDocumentAsync(segments, request, response);
            }
            else if (path == "/version" && request.HttpMethod == "GET")
            {
                await WriteJsonAsync(response, new JObject { ["MinimumClientVersion"] = MinimumClientVersion.ToString() });
            }
            else if (request.HttpMethod == "GET" && _files.TryGetValue(path, out byte[] file))
            {
                await response.OutputStream.WriteAsync(file, 0, file.Length);
            }
            else if (!path.StartsWith("/documents/") || !path.Contains("/images/"))
            {
                response.StatusCode = 404;
            }
            else if (request.HttpMethod == "PUT")
            {
                using (var body = new MemoryStream())
                {
                    await request.InputStream.CopyToAsync(body);
                    _images[path] = body.ToArray();
                }
                response.StatusCode = 201;
            }
            else if (request.HttpMethod == "GET" && _images.TryGetValue(path, out byte[] image))
            {
                await response.OutputStream.WriteAsync(image, 0, image.Length);
            }
            else
            {
                response.StatusCode = request.HttpMethod == "GET" ? 404 : 405;
            }
        }

        /// <summary>
        /// Appends a posted message to the document's list, or answers the list from ?from= on.
        /// </summary>
        private async Task RelayAsync(string path, string documentId, HttpListenerRequest request, HttpListenerResponse response)
        {
            List<string> messages = _messages.GetOrAdd(path, p => new List<string>());
            if (request.HttpMethod == "POST")
            {
                string message;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    message = await reader.ReadToEndAsync();
                }
                var change = JObject.Parse(message);
                HashSet<string> ids = _messageIds.GetOrAdd(path, p => new HashSet<string>());
                lock (messages)
                {
                    if ((string)change["MessageId"] != null && !ids.Add((string)change["MessageId"]))
                    {
                        response.StatusCode = 200;
                        return;
                    }
                    // Kept and applied in one step, so the items follow the order of the messages.
                    messages.Add(message);
                    var items = _documents.GetOrAdd(documentId, id => new Document()).Items;
                    if ((string)change["Action"] == "Delete")
                    {
                        items.TryRemove((string)change["Id"], out _);
                    }
                    else
                    {
                        items[(string)change["Id"]] = change["Item"].ToString();
                    }
                }
                response.StatusCode = 200;
            }
            else if (request.HttpMethod == "GET")
            {
                int.TryParse(request.QueryString["from"], out int from);
                string json;
                lock (messages)
                {
                    json = "[" + string.Join(",", messages.GetRange(Math.Min(Math.Max(0, from), messages.Count), Math.Max(0, messages.Count - Math.Max(0, from)))) + "]";
                }
                byte[] body = Encoding.UTF8.GetBytes(json);
                response.ContentType = "application/json";
                await response.OutputStream.WriteAsync(body, 0, body.Length);
            }
            else
            {
                response.StatusCode = 405;
            }
        }

        /// <summary>
        /// Creates a document, answers its metadata, checks its password or changes password or title.
        /// </summary>
        private async Task ServeDocumentAsync(string[] segments, HttpListenerRequest request, HttpListenerResponse response)
        {
            string id = segments[1];
            JObject body = request.HasEntityBody ? await ReadJsonAsync(request) : new JObject();
            _documents.TryGetValue(id, out Document document);
            if (segments.Length == 2 && request.HttpMethod == "POST")
            {
                response.StatusCode = _documents.TryAdd(id, new Document { Title = (string)body["Title"], Password = (string)body["Password"] }) ? 201 : 409;
                return;
            }
            if (segments.Length == 2 && request.HttpMethod == "GET")
            {
                if (document == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                await WriteJsonAsync(response, new JObject { ["DocumentName"] = document.Title, ["PasswordRequired"] = !string.IsNullOrEmpty(document.Password) });
                return;
            }

            string password = (string)body[segments[2] == "password" ? "CurrentPassword" : "Password"];
            if (!string.IsNullOrEmpty(document?.Password))
            {
                if (string.IsNullOrEmpty(password) || password != document.Password)
                {
                    response.StatusCode = string.IsNullOrEmpty(password) ? 401 : 403;
                    return;
                }
            }

            if (segments[2] == "authorize" && request.HttpMethod == "POST")
            {
                await WriteJsonAsync(response, new JObject { ["DocumentName"] = document?.Title, ["IsReadOnly"] = document?.IsReadOnly ?? false });
            }
            else if (segments[2] == "password" && request.HttpMethod == "PUT")
            {
                _documents.GetOrAdd(id, i => new Document()).Password = (string)body["Password"];
            }
            else if (segments[2] == "title" && request.HttpMethod == "PUT")
            {
                (document = _documents.GetOrAdd(id, i => new Document())).Title = (string)body["Title"];
                await WriteJsonAsync(response, new JObject { ["DocumentName"] = document.Title });
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private static async Task<JObject> ReadJsonAsync(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                string text = await reader.ReadToEndAsync();
                return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
            }
        }

        private static async Task WriteJsonAsync(HttpListenerResponse response, JObject json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json.ToString());
            response.ContentType = "application/json";
            await response.OutputStream.WriteAsync(body, 0, body.Length);
        }
    }

    /// <summary>
    /// A shared document: its title, its password (null: none) and its items as JSON, by item id.
    /// </summary>
    public class Document
    {
        public string Title { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Whether the clients may only look at the document (set by whoever runs the server).
        /// </summary>
        public bool IsReadOnly { get; set; }

        public ConcurrentDictionary<string, string> Items { get; } = new ConcurrentDictionary<string, string>();
    }
}
