using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace PersistenceBase
{
    /// <summary>
    /// Copies a folder published on a web server to a local folder. The server lists the folder's
    /// files in an index file, one file name a line.
    /// </summary>
    public static class FileDownloader
    {
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// Starts copying the files listed in repository/indexFileName into targetFolder in the
        /// background; files already there are kept. Failures are traced, never thrown.
        /// </summary>
        public static Task BeginDownloadFolderNoExceptions(Uri repository, string indexFileName, string targetFolder)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await DownloadFolderAsync(repository, indexFileName, targetFolder).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("FileDownloader: could not download " + repository + ": " + e.Message);
                }
            });
        }

        private static async Task DownloadFolderAsync(Uri repository, string indexFileName, string targetFolder)
        {
            // The repository address names a folder, so relative names resolve inside it.
            var folderUri = repository.AbsoluteUri.EndsWith("/") ? repository : new Uri(repository.AbsoluteUri + "/");
            string index = await HttpClient.GetStringAsync(new Uri(folderUri, indexFileName)).ConfigureAwait(false);
            Directory.CreateDirectory(targetFolder);

            var names = index.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Trim())
                .Where(line => line.Length > 0);
            foreach (string name in names)
            {
                string target = Path.Combine(targetFolder, Path.GetFileName(name));
                if (File.Exists(target))
                {
                    continue;
                }

                // Written to a part file first, so a broken download leaves no file behind.
                string part = target + ".part";
                using (var response = await HttpClient.GetAsync(new Uri(folderUri, name)).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    using (var file = new FileStream(part, FileMode.Create))
                    {
                        await response.Content.CopyToAsync(file).ConfigureAwait(false);
                    }
                }
                File.Move(part, target);
            }
        }
    }
}
