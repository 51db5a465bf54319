using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace InputFramework.MultiUserControls.Files
{
    /// <summary>
    /// A list kept as an XML array file (the recent files, the pinned folders). Failures to read or
    /// write are traced with the owner's name: a list that cannot be read is empty, one that cannot be
    /// written stays in memory.
    /// </summary>
    internal static class XmlListFile
    {
        public static void Write<T>(string storagePath, IEnumerable<T> items, string owner)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(storagePath));
                using (FileStream stream = File.Create(storagePath))
                {
                    new XmlSerializer(typeof(T[])).Serialize(stream, items.ToArray());
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Trace.TraceWarning(owner + ": cannot write " + storagePath + ": " + e.Message);
            }
        }

        public static T[] Read<T>(string storagePath, string owner)
        {
            if (!File.Exists(storagePath))
            {
                return new T[0];
            }

            try
            {
                using (FileStream stream = File.OpenRead(storagePath))
                {
                    return (T[])new XmlSerializer(typeof(T[])).Deserialize(stream);
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidOperationException || e is UnauthorizedAccessException)
            {
                Trace.TraceWarning(owner + ": cannot read " + storagePath + ": " + e.Message);
                return new T[0];
            }
        }
    }
}
