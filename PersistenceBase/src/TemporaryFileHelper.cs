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
        private static readonly Lazy<string> UniqueFolder = new Lazy<string>(() =>
        {
            var process = Process.GetCurrentProcess();
            string folder = Path.Combine(Path.GetTempPath(), "galrotix", AppDomain.CurrentDomain.FriendlyName,
                DateTime.Now.ToString("yyyyMMdd_HHmmss") + "_" + process.Id);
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
        public static string GetTempFileName(string prefix, string extension)
        {
            return AppAndStartTimeUniqueTempFolder + prefix + Guid.NewGuid().ToString("N") + extension;
        }
    }
}
