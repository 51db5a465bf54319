using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace RemoteCollaboration
{
    /// <summary>
    /// Uploads the local image files of one shared document to the collaboration server, one
    /// upload at a time in the order asked. An image is put (HTTP PUT, the file as body) at
    /// &lt;server&gt;/documents/&lt;document id&gt;/images/&lt;image id&gt;&lt;extension&gt;, and that address is
    /// the image's remote URL. The server address is the configured one (RemoteConfiguration).
    /// </summary>
    public class RemoteImageProcessingQueue : IDisposable
    {
        private readonly Uri _documentImagesAddress;
        private readonly HttpClient _httpClient = new HttpClient();
        private readonly SemaphoreSlim _uploadTurn = new SemaphoreSlim(1, 1);

        /// <exception cref="InvalidOperationException">No collaboration server is configured.</exception>
        public RemoteImageProcessingQueue(string documentId)
        {
            using (var configuration = new RemoteConfiguration())
            {
                var server = configuration.CollaborationServer
                    ?? throw new InvalidOperationException("No collaboration server is configured (setting "
                        + RemoteConfiguration.CollaborationServerKey + " in " + RemoteConfiguration.ConfigFileName + ").");
                _documentImagesAddress = new Uri(server, "documents/" + Uri.EscapeDataString(documentId) + "/images/");
            }
        }

        /// <summary>
        /// A queue for the storage's document that has the document authorized before each upload.
        /// </summary>
        public RemoteImageProcessingQueue(RemoteStorage storage)
            : this(storage.DocumentId)
        {
            _authorize = storage.AuthorizeAsync;
        }

        private readonly Func<Task> _authorize;

        /// <summary>
        /// Uploads the image file at url (a local path or file: URL) as a new image.
        /// </summary>
        /// <exception cref="UploadFailedException">The upload failed (InnerException: IOException).</exception>
        public Task<Uri> RemoteImageUploadAsync(string url)
        {
            return this.RemoteImageUploadAsync(Guid.NewGuid().ToString("N"), url);
        }

        /// <summary>
        /// Uploads the image file at url as the image of the item with this id.
        /// </summary>
        public Task<Uri> RemoteImageUploadAsync(Guid id, string url)
        {
            return this.RemoteImageUploadAsync(id.ToSchemaIdString(), url);
        }

        /// <summary>
        /// Uploads the image file at url (a local path or file: URL) as the image with this id (the
        /// item's schema id), replacing an earlier upload for the id.
        /// </summary>
        /// <exception cref="UploadFailedException">The upload failed (InnerException: IOException).</exception>
        public async Task<Uri> RemoteImageUploadAsync(string id, string url)
        {
            string path = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && uri.IsFile ? uri.LocalPath : url;
            var target = new Uri(_documentImagesAddress, Uri.EscapeDataString(id) + Path.GetExtension(path));

            await _uploadTurn.WaitAsync().ConfigureAwait(false);
            try
            {
                if (_authorize != null)
                {
                    await _authorize().ConfigureAwait(false);
                }
                var stopwatch = Stopwatch.StartNew();
                using (var file = File.OpenRead(path))
                using (var content = new StreamContent(file))
                using (var response = await _httpClient.PutAsync(target, content).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                }
                RemoteQueueStatistics.Instance.AddMessage(stopwatch.Elapsed);
                return target;
            }
            catch (IOException e)
            {
                throw new UploadFailedException("Cannot upload the image file '" + path + "': " + e.Message, e);
            }
            catch (Exception e) when (e is HttpRequestException || e is WebException)
            {
                throw new UploadFailedException("Cannot upload the image file '" + path + "' to " + target + ": " + e.Message,
                    new IOException(e.Message, e));
            }
            finally
            {
                _uploadTurn.Release();
            }
        }

        public void Dispose()
        {
            _httpClient.Dispose();
            _uploadTurn.Dispose();
        }
    }
}
