using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace PenConfigLibrary
{
    /// <summary>
    /// Keeps the known pens in PenConfigs.xml in the user's application data folder (galrotix),
    /// so they survive a restart. Every read goes to the file, so writes through
    /// SerializePenConfigs are seen at once.
    /// </summary>
    public class PenFactory
    {
        private static readonly object FileLock = new object();
        private static PenFactory _instance;

        public static PenFactory Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PenFactory();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The stored pens; empty when there is no file yet.
        /// </summary>
        public List<PenConfig> PenConfigs
        {
            get
            {
                lock (FileLock)
                {
                    string file = GetConfigFile();
                    if (!File.Exists(file))
                    {
                        return new List<PenConfig>();
                    }
                    using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                        return (List<PenConfig>)new DataContractSerializer(typeof(List<PenConfig>)).ReadObject(stream);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the pen; a stored pen with the same id is replaced.
        /// </summary>
        public void AddPenConfig(PenConfig penConfig)
        {
            lock (FileLock)
            {
                List<PenConfig> configs = PenConfigs;
                configs.RemoveAll(c => c.Id == penConfig.Id);
                configs.Add(penConfig);
                SerializePenConfigs(configs);
            }
        }

        /// <summary>
        /// Replaces the stored pens with the given list.
        /// </summary>
        public static void SerializePenConfigs(List<PenConfig> penConfigs)
        {
            lock (FileLock)
            {
                string file = GetConfigFile();
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                using (Stream stream = new FileStream(file, FileMode.Create))
                {
                    new DataContractSerializer(typeof(List<PenConfig>)).WriteObject(stream, penConfigs);
                }
            }
        }

        private static string GetConfigFile()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "galrotix", "PenConfigs.xml");
        }
    }
}
