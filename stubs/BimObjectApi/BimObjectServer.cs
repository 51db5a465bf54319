// Stand-in for the BIMobject web services that the catalog plug-in (001_BimCatalog) calls: the identity server's
// token endpoint (client-credentials form post) and the search API v1 (filter trees, product search with paging,
// product by id, product images). It serves the small catalog in catalog.json over HTTP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace BimObjectApi
{
    public class BimObjectServer : IDisposable
    {
        // A 1x1 PNG, served as every product's image.
        private static readonly byte[] Image = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _catalog;
        private readonly Dictionary<string, DateTime> _tokens = new Dictionary<string, DateTime>();
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly int _tokenLifetime;

        /// <summary>Starts the server on a free loopback port; tokens go to this client and live tokenLifetime seconds.</summary>
        public BimObjectServer(string clientId, string clientSecret, int tokenLifetime)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _tokenLifetime = tokenLifetime;
            using (var reader = new StreamReader(typeof(BimObjectServer).Assembly.GetManifestResourceStream("catalog.json")))
            {
                _catalog = JObject.Parse(reader.ReadToEnd());
            }
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        public string BaseUrl { get; }

        public string TokenUrl => BaseUrl + "identity/connect/token";

        public string ProductUrl => BaseUrl + "search/v1/products/";

        /// <summary>The request lines received, e.g. "GET /search/v1/products/?page=1".</summary>
        public List<string> Requests { get; } = new List<string>();

        public int TokensIssued { get; private set; }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Respond(context);
                }
                catch (Exception)
                {
                    // A failed request ends only itself; the server goes on with the next.
                    context.Response.Abort();
                }
            }
        }

        private void Respond(HttpListenerContext context)
        {
            var request = context.Request;
            lock (Requests)
            {
                Requests.Add(request.HttpMethod + " " + request.RawUrl);
            }
            int status;
            JToken body;
            var path = request.Url.AbsolutePath;
            if (path == "/identity/connect/token" && request.HttpMethod == "POST")
            {
                body = IssueToken(new StreamReader(request.InputStream).ReadToEnd(), out status);
            }
            else if (path.StartsWith("/images/") && Product(path.Substring(8).Replace(".png", "")) != null)
            {
                context.Response.ContentType = "image/png";
                context.Response.OutputStream.Write(Image, 0, Image.Length);
                context.Response.Close();
                return;
            }
            else if (!path.StartsWith("/search/v1/products/"))
            {
                status = 404;
                body = new JObject { ["error"] = "not found" };
            }
            else if (!HasValidToken(request.Headers["Authorization"]))
            {
                status = 401;
                body = new JObject { ["error"] = "invalid_token" };
            }
            else
            {
                body = Search(path.Substring(20), request, out status);
            }
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private JToken IssueToken(string form, out int status)
        {
            var fields = form.Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => WebUtility.UrlDecode(pair[0]), pair => pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "");
            // This stub checks only client_id and client_secret. It never reads grant_type and
            // gives every token the scope search_api whatever scope was asked for, whereas an
            // OAuth 2.0 token endpoint requires grant_type and rejects one it does not support.
            if (!fields.TryGetValue("client_id", out var id) || id != _clientId
                || !fields.TryGetValue("client_secret", out var secret) || secret != _clientSecret)
            {
                status = 400;
                return new JObject { ["error"] = "invalid_client" };
            }
            var token = Guid.NewGuid().ToString("N");
            lock (_tokens)
            {
                _tokens[token] = DateTime.UtcNow.AddSeconds(_tokenLifetime);
                TokensIssued++;
            }
            status = 200;
            return new JObject { ["access_token"] = token, ["expires_in"] = _tokenLifetime, ["token_type"] = "Bearer", ["scope"] = "search_api" };
        }

        private bool HasValidToken(string authorization)
        {
            lock (_tokens)
            {
                // The scheme must be written exactly as "Bearer " here, unlike HTTP, which treats
                // authentication scheme names as case-insensitive, so a header starting with
                // "bearer " gets a 401 from this stub.
                return authorization != null && authorization.StartsWith("Bearer ")
                    && _tokens.TryGetValue(authorization.Substring(7), out var expiry) && DateTime.UtcNow < expiry;
            }
        }

        private JToken Search(string rest, HttpListenerRequest request, out int status)
        {
            status = 200;
            if (rest.StartsWith("filters/"))
            {
                var tree = _catalog["filters"][rest.Substring(8).TrimEnd('/')];
                if (tree != null)
                {
                    return new JObject { ["data"] = tree };
                }
            }
            else if (rest.Length > 0)
            {
                var product = Product(rest);
                if (product != null)
                {
                    return new JObject { ["data"] = Hit(product) };
                }
            }
            else
            {
                var query = request.QueryString;
                var page = int.Parse(query["page"]);
                var pageSize = int.Parse(query["pageSize"]);
                var text = query["filter.fullText"] ?? "";
                var filters = query.AllKeys.Where(key => key != null && key.StartsWith("filter.") && key.EndsWith(".id") && query[key] != "")
                    .Select(key => query[key]).ToList();
                var hits = _catalog["products"].Where(product => product.Value<string>("name").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                    && filters.All(filter => product["filters"].Values<string>().Contains(filter))).ToList();
                return new JObject
                {
                    ["data"] = new JArray(hits.Skip((page - 1) * pageSize).Take(pageSize).Select(Hit)),
                    ["meta"] = new JObject { ["page"] = page, ["pageSize"] = pageSize, ["totalCount"] = hits.Count }
                };
            }
            status = 404;
            return new JObject { ["error"] = "not found" };
        }

        private JToken Product(string id)
        {
            return _catalog["products"].FirstOrDefault(product => product.Value<string>("id") == id);
        }

        private JObject Hit(JToken product)
        {
            var id = product.Value<string>("id");
            return new JObject
            {
                ["id"] = id,
                ["name"] = product["name"],
                ["permalink"] = BaseUrl + "product/" + id,
                ["imageUrl"] = BaseUrl + "images/" + id + ".png"
            };
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
