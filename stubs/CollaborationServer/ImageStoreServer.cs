// Stand-in for the collaboration server (the server is not rebuilt): an HTTP server on a free
// 127.0.0.1 port that keeps each image put to /documents/<id>/images/<name> in memory
// (201 Created) and serves it back on GET (404 when unknown), and relays the change messages of a
// document among its clients: POST /documents/<id>/messages appends the body (one JSON message)
// to the document's list, GET /documents/<id>/messages?from=<index> answers the messages from
// that index on as a JSON array. Files put into Files (e.g. the samples repository) are served on GET.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CollaborationServer
{
    public class ImageStoreServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentDictionary<string, byte[]> _images = new ConcurrentDictionary<string, byte[]>();
        private readonly ConcurrentDictionary<string, List<string>> _messages = new ConcurrentDictionary<string, List<string>>();
        private readonly ConcurrentDictionary<string, byte[]> _files = new ConcurrentDictionary<string, byte[]>();

        public ImageStoreServer()
        {
            var freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            int port = ((IPEndPoint)freePort.LocalEndpoint).Port;
            freePort.Stop();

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

                var request = context.Request;
                var response = context.Response;
                string path = request.Url.AbsolutePath;
                if (path.StartsWith("/documents/") && path.EndsWith("/messages"))
                {
                    await RelayAsync(path, request, response);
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
                response.Close();
            }
        }

        /// <summary>
        /// Appends a posted message to the document's list, or answers the list from ?from= on.
        /// </summary>
        private async Task RelayAsync(string path, HttpListenerRequest request, HttpListenerResponse response)
        {
            List<string> messages = _messages.GetOrAdd(path, p => new List<string>());
            if (request.HttpMethod == "POST")
            {
                string message;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    message = await reader.ReadToEndAsync();
                }
                lock (messages)
                {
                    messages.Add(message);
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
    }
}
