/*
 * Reads product entries and filter categories from a remote product search service over HTTP and
 * exposes them through the catalog plugin interface. Initialize must run before any query: it
 * fills in configuration defaults, builds the HttpClient (through the system proxy when one is
 * set) and creates eight fixed top-level categories, each given RetrieveJsonAsync as its way to
 * fetch JSON. Every lookup or search builds a path that RetrieveJsonAsync appends to the
 * configured product base URL. Before each request, RequestTokenAsync supplies a bearer token,
 * which it caches until shortly before it expires. Each response's "data" element is converted
 * into a ProductItem or a ProductEntry array, and Dispose releases the client.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CatalogPlugins;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BimCatalog
{
  //==================================================================================================================================
  //
  // Documentation for BIMobject Search API
  // https://developer.bimobject.com/start-here-documentation/search-api-v1-documentation
  //
  //==================================================================================================================================

  /// <summary>
  /// Access to materials in the BIMobject content catalog.
  /// </summary>
  public class BimCatalogPlugin : ICatalogPlugin, IDisposable
  {
    /// <summary>
    /// These are keys into the host-supplied configuration dictionary: InitialConfiguration writes
    /// defaults under them and the request methods read them back.
    /// </summary>
    private static readonly string VersionKey = "version";
    private static readonly string TokenUrlKey = "tokenUrl";
    private static readonly string ProductUrlKey = "productUrl";
    private static readonly string clientIdKey = "clientId";
    private static readonly string clientSecretKey = "clientSecret";

    /// <summary>
    /// The stored value is compared as a string, so "1" matches and anything else, or no entry,
    /// resets all settings.
    /// </summary>
    private const int _configVersion = 1; // A change in this number will update the configuration file to its default setting

    #region Private fields

    /// <summary>
    /// Only a reference is kept, so defaults written by InitialConfiguration land in the caller's
    /// own dictionary object.
    /// </summary>
    private IDictionary<string, string> _configuration;

    private HttpClient _client;

    // Cached information from server
    private BimCategory[] _topLevelCategories;

    /// <summary>
    /// The cached token is reused by RequestTokenAsync until the current time reaches
    /// _tokenExpiration.
    /// </summary>
    private string _token;
    private DateTime _tokenExpiration;

    #endregion Private fields

    public string Name => "BIMobject";

    public void Initialize(IDictionary<string, string> pluginConfiguration)
    {
      _configuration = pluginConfiguration;

      InitialConfiguration();

      // An expiry equal to now makes the first RequestTokenAsync call fetch a token, because its
      // check is Now >= expiry.
      _tokenExpiration = DateTime.Now;
      _topLevelCategories = new BimCategory[8]; // 8 hardcoded in the code below

      // Any previous client is disposed so that calling Initialize again replaces it instead of
      // keeping two.
      _client?.Dispose();
      if (WebRequest.DefaultWebProxy != null)
      {
        HttpClientHandler handler = new HttpClientHandler();
        // The current user's default credentials are placed on the process-wide proxy object, so
        // requests through an authenticating proxy can pass it.
        WebRequest.DefaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
        handler.Proxy = WebRequest.DefaultWebProxy;
        // With disposeHandler true, disposing the client in Dispose or a later Initialize also
        // disposes this handler.
        _client = new HttpClient(handler, disposeHandler: true);
        _client.DefaultRequestHeaders.Add("Connection", "keep-alive");
      }
      else
      {
        _client = new HttpClient();
      }

      // Each category receives a relative path, the query prefix for its product filter, whether
      // it has child levels and the fetch delegate; brands, content types and file types are flat
      // lists.
      _topLevelCategories[0] = new BimCategory { Name = "Brands", Id = string.Empty, Children = null };
      _topLevelCategories[0].Initialize(path: "filters/brands/", filterStart: "filter.brand.id=", hasChildren: false, getJson: RetrieveJsonAsync, true);

      _topLevelCategories[1] = new BimCategory { Name = "Categories", Id = string.Empty, Children = null };
      _topLevelCategories[1].Initialize(path: "filters/categories/", filterStart: "filter.category.id=", hasChildren: true, getJson: RetrieveJsonAsync, true);

      _topLevelCategories[2] = new BimCategory { Name = "Content Types", Id = string.Empty, Children = null };
      _topLevelCategories[2].Initialize(path: "filters/contenttypes/", filterStart: "filter.contentType.id=", hasChildren: false, getJson: RetrieveJsonAsync, true);

      _topLevelCategories[3] = new BimCategory { Name = "File Types", Id = string.Empty, Children = null };
      _topLevelCategories[3].Initialize(path: "filters/filetypes/", filterStart: "filter.fileType.id=", hasChildren: false, getJson: RetrieveJsonAsync, true);

      _topLevelCategories[4] = new BimCategory { Name = "Materials", Id = string.Empty, Children = null };
      _topLevelCategories[4].Initialize(path: "filters/materials/", filterStart: "filter.material.id=", hasChildren: true, getJson: RetrieveJsonAsync, true);

      _topLevelCategories[5] = new BimCategory { Name = "Master Format 2014", Id = string.Empty, Children = null };
      _topLevelCategories[5].Initialize(path: "filters/classifications/masterformat2014/", filterStart: "filter.classifications.masterFormat.id=", hasChildren: true, getJson: RetrieveJsonAsync, true);

      _topLevelCategories[6] = new BimCategory { Name = "Omniclass", Id = string.Empty, Children = null };
      _topLevelCategories[6].Initialize(path: "filters/classifications/omniclass/", filterStart: "filter.classifications.omniClass.id=", hasChildren: true, getJson: RetrieveJsonAsync, true);

      _topLevelCategories[7] = new BimCategory { Name = "Uniformat 2", Id = string.Empty, Children = null };
      _topLevelCategories[7].Initialize(path: "filters/classifications/uniformat2/", filterStart: "filter.classifications.uniFormat2.id=", hasChildren: true, getJson: RetrieveJsonAsync, true);
    }

    /// <summary>
    /// The Guid's string form is the whole path, so the request goes to the product base URL
    /// followed by that id.
    /// </summary>
    public async Task<ICatalogEntry> GetEntryAsync(Guid uid)
    {
      var json = await RetrieveJsonAsync(uid.ToString());
      var data = JObject.Parse(json)["data"];
      return data.ToObject<ProductItem>();
    }

    public Task<IEnumerable<ICatalogCategory>> GetTopLevelCategoriesAsync()
    {
      // The cached array is returned without a network call; the categories fetch their own
      // contents later through the delegate.
      return Task.FromResult<IEnumerable<ICatalogCategory>>(_topLevelCategories);
    }

    /// <summary>
    /// Null keywords become empty, so the full-text filter is still sent, with no value. Example:
    /// "oak door", page 2, size 20 gives "?filter.fullText=oak+door&amp;page=2&amp;pageSize=20".
    /// </summary>
    public async Task<IEnumerable<ICatalogEntry>> SearchForEntriesAsync(string keywords, int pageNumber, int pageSize)
    {
      if (keywords == null)
        keywords = string.Empty;

      var encodedKeywords = WebUtility.UrlEncode(keywords);
      var urlPart = $"?filter.fullText={encodedKeywords}&page={pageNumber}&pageSize={pageSize}";

      var json = await RetrieveJsonAsync(urlPart);
      var data = JObject.Parse(json)["data"];
      return data.ToObject<ProductEntry[]>();
    }

    public async Task<IEnumerable<ICatalogEntry>> SearchForEntriesAsync(ICatalogCategory category, int pageNumber, int pageSize)
    {
      // The category's ProductSearchQuery is appended after '&' as further query parameters.
      var bimCategory = category as BimCategory;
      var urlPart = $"?page={pageNumber}&pageSize={pageSize}&{bimCategory.ProductSearchQuery}";

      var json = await RetrieveJsonAsync(urlPart);
      var data = JObject.Parse(json)["data"];
      return data.ToObject<ProductEntry[]>();
    }

    /// <summary>
    /// The keyword and category forms are combined in one query string.
    /// </summary>
    public async Task<IEnumerable<ICatalogEntry>> SearchForEntriesAsync(ICatalogCategory category, string keywords,
      int pageNumber, int pageSize)
    {
      if (keywords == null)
        keywords = string.Empty;

      var encodedKeywords = WebUtility.UrlEncode(keywords);
      var bimCategory = category as BimCategory;
      var urlPart = $"?filter.fullText={encodedKeywords}&page={pageNumber}&pageSize={pageSize}&{bimCategory.ProductSearchQuery}";

      var json = await RetrieveJsonAsync(urlPart);
      var data = JObject.Parse(json)["data"];
      return data.ToObject<ProductEntry[]>();
    }

    private void InitialConfiguration()
    {
      // A settings change is detected only by this version string, so existing settings survive
      // until _configVersion changes.
      if (!_configuration.ContainsKey(VersionKey) || (_configuration[VersionKey] != _configVersion.ToString()))
      {
        _configuration[TokenUrlKey] = "https://accounts.bimobject.com/identity/connect/token";
        _configuration[ProductUrlKey] = "https://api.bimobject.com/search/v1/products/";
        _configuration[clientIdKey] = "YOUR_CLIENT_ID";
        _configuration[clientSecretKey] = "YOUR_CLIENT_SECRET";

        _configuration[VersionKey] = _configVersion.ToString();
      }
    }

    /// <summary>
    /// The form posted below follows the OAuth client-credentials flow with the search scope.
    /// </summary>
    private async Task<string> RequestTokenAsync()
    {
      if (DateTime.Now >= _tokenExpiration)
      {
        var tokenUrl = _configuration[TokenUrlKey];
        var clientId = _configuration[clientIdKey];
        var clientSecret = _configuration[clientSecretKey];

        using (var request = new HttpRequestMessage(HttpMethod.Post, tokenUrl))
        {
          request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
          request.Content = new FormUrlEncodedContent(new Dictionary<string, string>
          {
            { "client_id", clientId },
            { "client_secret", clientSecret },
            { "scope", "search_api" },
            { "grant_type", "client_credentials" }
          });
          using (var response = await _client.SendAsync(request))
          {
            // A non-success status throws and leaves the old token and expiry untouched, so the
            // next call tries again.
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync();
            var data = JObject.Parse(json);

            _token = data.Value<string>("access_token");
            var expires_in = data.Value<int>("expires_in");
            // The expiry is moved five minutes earlier than the server states; with expires_in
            // 3600, the token is reused for 55 minutes.
            _tokenExpiration = DateTime.Now + TimeSpan.FromSeconds(expires_in) - TimeSpan.FromMinutes(5);
          }
        }
      }

      return _token;
    }

    /// <summary>
    /// All service calls pass through here. The path is appended directly to the base URL, so it
    /// must be either an id or a query string starting with '?'.
    /// </summary>
    private async Task<string> RetrieveJsonAsync(string path)
    {
      var detailViewUrl = _configuration[ProductUrlKey] + path;
      var jwt = await RequestTokenAsync();
      // jwt is a large string of characters that we pass to the request in a header
      // in the form of "Bearer <token>"

      using (var request = new HttpRequestMessage(HttpMethod.Get, detailViewUrl))
      {
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jwt);
        using (var response = await _client.SendAsync(request))
        {
          // A failing status throws before the body is read, so callers never parse an error
          // response as data.
          response.EnsureSuccessStatusCode();

          var json = await response.Content.ReadAsStringAsync();
          return json;
        }
      }
    }

    public void Dispose()
    {
      // The null check lets Dispose run even if Initialize never did.
      _client?.Dispose();
    }
  }
}
