using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace PersistenceBase.Cache
{
    /// <summary>
    /// A local copy of files named by URL, in the cache folder
    /// &lt;LocalApplicationData&gt;/galrotix/FileCache. A file is fetched once (downloaded, or copied
    /// for a file: URL or local path) and then served from the folder.
    /// </summary>
    public static class FileCache
    {
        public static readonly string CacheFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "galrotix", "FileCache");

        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// The fetches under way, by cache file, so a URL asked for twice at once is fetched once.
        /// </summary>
        private static readonly Dictionary<string, Task<string>> Fetches = new Dictionary<string, Task<string>>();

        /// <summary>
        /// Returns the path of the local copy of the file at url, fetching it first when the cache
        /// does not hold it yet.
        /// </summary>
        public static Task<string> HitAndStoreAsync(string url)
        {
            string cachePath = GetCachePath(url);
            lock (Fetches)
            {
                if (File.Exists(cachePath))
                {
                    return Task.FromResult(cachePath);
                }

                if (!Fetches.TryGetValue(cachePath, out Task<string> fetch))
                {
                    // Run apart from this lock, which StoreAsync takes again when it ends.
                    fetch = Task.Run(() => StoreAsync(url, cachePath));
                    Fetches[cachePath] = fetch;
                }
                return fetch;
            }
        }

        /// <summary>
        /// Stores the local file localPath as the cached copy of url (for a file just uploaded to url),
        /// then deletes the least recently written cache files until the cache holds at most
        /// maxCacheSize bytes.
        /// </summary>
        public static async Task AddToCacheAsync(string url, string localPath, long maxCacheSize)
        {
            string cachePath = GetCachePath(url);
            Directory.CreateDirectory(CacheFolder);
            string partPath = cachePath + ".part";
            using (var source = File.OpenRead(localPath))
            using (var target = new FileStream(partPath, FileMode.Create))
            {
                await source.CopyToAsync(target).ConfigureAwait(false);
            }

            lock (Fetches)
            {
                File.Delete(cachePath);
                File.Move(partPath, cachePath);

                long size = 0;
                var files = new DirectoryInfo(CacheFolder).GetFiles().Where(f => f.Extension != ".part")
                    .OrderByDescending(f => f.LastWriteTimeUtc);
                foreach (FileInfo file in files)
                {
                    size += file.Length;
                    if (size > maxCacheSize && file.FullName != cachePath)
                    {
                        file.Delete();
                    }
                }
            }
        }

        private static async Task<string> StoreAsync(string url, string cachePath)
        {
            try
            {
                Directory.CreateDirectory(CacheFolder);
                // Written to a part file first, so a failed fetch leaves no cache file behind.
                string partPath = cachePath + ".part";
                bool isLocal = !Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || uri.IsFile;
                using (var target = new FileStream(partPath, FileMode.Create))
                {
                    if (isLocal)
                    {
                        using (var source = File.OpenRead(uri?.LocalPath ?? url))
                        {
                            await source.CopyToAsync(target).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        using (var response = await HttpClient.GetAsync(uri).ConfigureAwait(false))
                        {
                            response.EnsureSuccessStatusCode();
                            await response.Content.CopyToAsync(target).ConfigureAwait(false);
                        }
                    }
                }

                File.Delete(cachePath);
                File.Move(partPath, cachePath);
                return cachePath;
            }
            finally
            {
                lock (Fetches)
                {
                    Fetches.Remove(cachePath);
                }
            }
        }

        /// <summary>
        /// The cache file of a URL: the SHA-1 of the URL, with the extension of the URL's file.
        /// </summary>
        private static string GetCachePath(string url)
        {
            string name;
            using (var sha1 = SHA1.Create())
            {
                name = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(url)).Select(b => b.ToString("x2")));
            }

            string fileName = Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? uri.AbsolutePath : url;
            return Path.Combine(CacheFolder, name + Path.GetExtension(fileName));
        }
    }
}
