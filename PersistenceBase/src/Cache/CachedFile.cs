using System;
using System.Threading.Tasks;

namespace PersistenceBase.Cache
{
    /// <summary>
    /// The local copy of a file named by URL or path, held in the FileCache.
    /// </summary>
    public class CachedFile
    {
        private CachedFile(string cachedFilePath)
        {
            CachedFilePath = cachedFilePath;
        }

        public string CachedFilePath { get; }

        public Uri CachedFileUri => new Uri(CachedFilePath);

        /// <summary>
        /// The cached copy of the file at url, fetched first when the cache does not hold it.
        /// </summary>
        public static async Task<CachedFile> CreateAsync(string url)
        {
            return new CachedFile(await FileCache.HitAndStoreAsync(url).ConfigureAwait(false));
        }

        /// <summary>
        /// As CreateAsync, waiting for the fetch.
        /// </summary>
        public static CachedFile Create(string url)
        {
            return CreateAsync(url).GetAwaiter().GetResult();
        }
    }
}
