using System;
using System.Diagnostics;
using System.IO;

namespace PersistenceBase
{
    /// <summary>
    /// Temporary files of the running program, kept apart per program and start: everything lies
    /// in &lt;temp&gt;/galrotix/&lt;program&gt;/&lt;start time&gt;_&lt;process id&gt;/.
    /// </summary>
    public static class TemporaryFileHelper
    {
        /// <summary>
        /// The folder that holds the run folders of this program.
        /// </summary>
        private static readonly string AppFolder = Path.Combine(Path.GetTempPath(), "galrotix", AppDomain.CurrentDomain.FriendlyName);

        private static readonly Lazy<string> UniqueFolder = new Lazy<string>(() =>
        {
            var process = Process.GetCurrentProcess();
            string folder = Path.Combine(AppFolder, DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + process.Id);
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        });

        /// <summary>
        /// The folder of this program run, created on first use, ending in a directory separator.
        /// </summary>
        public static string AppAndStartTimeUniqueTempFolder => UniqueFolder.Value;

        /// <summary>
        /// A new, not yet existing file name in the run's folder: prefix, a unique part, extension
        /// (given with its dot).
        /// </summary>
        public static string GetTempFileName(string prefix = "", string extension = "")
        {
            return AppAndStartTimeUniqueTempFolder + prefix + Guid.NewGuid().ToString("N") + extension;
        }

        /// <summary>
        /// Deletes the folders of earlier runs of this program that were last written longer than
        /// maxAge ago; the folder of this run stays. A folder that cannot be deleted (still in use) is
        /// left for a later run.
        /// </summary>
        public static void CleanupAppUniqueFolder(TimeSpan maxAge)
        {
            if (!Directory.Exists(AppFolder))
            {
                return;
            }

            string current = UniqueFolder.IsValueCreated ? UniqueFolder.Value.TrimEnd(Path.DirectorySeparatorChar) : null;
            foreach (string folder in Directory.GetDirectories(AppFolder))
            {
                if (folder == current || DateTime.Now - Directory.GetLastWriteTime(folder) <= maxAge)
                {
                    continue;
                }

                try
                {
                    Directory.Delete(folder, true);
                }
                catch (IOException e)
                {
                    Trace.TraceInformation("TemporaryFileHelper: could not delete " + folder + ": " + e.Message);
                }
                catch (UnauthorizedAccessException e)
                {
                    Trace.TraceInformation("TemporaryFileHelper: could not delete " + folder + ": " + e.Message);
                }
            }
        }
    }
}
