using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace InputFramework.MultiUserControls.Performance
{
    /// <summary>
    /// A performance log file: a character-separated table whose columns are the registered
    /// measures, one row per line.
    /// </summary>
    public class PerformanceCsvLogging
    {
        private readonly string _filePath;
        private readonly string _separator;

        public PerformanceCsvLogging(string filePath, string separator)
        {
            _filePath = filePath;
            _separator = separator;
        }

        /// <summary>
        /// The measures the file has columns for, in column order.
        /// </summary>
        public IList<string> Measures { get; private set; } = new List<string>();

        /// <summary>
        /// Sets the columns and starts the file with their header line (an existing file is
        /// replaced).
        /// </summary>
        public void RegisterPerformanceMeasures(IEnumerable<string> measures)
        {
            Measures = measures.ToList();
            string folder = Path.GetDirectoryName(_filePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllText(_filePath, string.Join(_separator, Measures) + "\r\n");
        }
    }
}
