/*
 * Holds application-wide settings that DataContractSerializer writes to and reads from an XML
 * file. Only the members marked DataMember are stored; ResourceDirectory is computed on each read
 * and never saved. WriteToXML creates the target folder first and sends any failure to Trace
 * instead of throwing. LoadFromXML lets its exceptions reach the caller. Both methods build the
 * serializer from the same known-type list, so what one writes the other can read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Windows;
using System.IO;
using System.Diagnostics;
using InputFramework.AppDevices;
using InputFramework.Logging;

namespace Pinboard
{
    [DataContract]
    public class GlobalSettings
    {

        /// <summary>
        /// These defaults apply to instances built with new; a loaded object takes its values from
        /// the file.
        /// </summary>
        public GlobalSettings()
        {
            CleanShutdown = true;
            CreatorMode = "Flickr";
            // Joined with a backslash, so the result is a Windows-style path below the current
            // user's Desktop folder.
            CreatorFilePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + @"\galrotix\pinboard\Libraries\Pictures";
        }
        #region Accessors
        [DataMember]
        public bool CleanShutdown { get; set; }

        [DataMember]
        public string CreatorMode { get; set; }

        [DataMember]
        public string CreatorFilePath { get; set; }
        #endregion

        /// <summary>
        /// Returns the temporary folder that PersistenceBase.TemporaryFileHelper keeps for this
        /// application and start time, creating it first if it does not exist yet.
        /// </summary>
        public string ResourceDirectory
        {
            get
            {

                EnsureDirectoryExists(PersistenceBase.TemporaryFileHelper.AppAndStartTimeUniqueTempFolder);

                return PersistenceBase.TemporaryFileHelper.AppAndStartTimeUniqueTempFolder;
            }
        }


        /// <summary>
        /// Writes a GlobalSettings object in XML format to the given file
        /// </summary>
        /// <param name="filename">Filename</param>
        public static void WriteToXML(string filename, GlobalSettings root)
        {
            try
            {
                string FilePath = Path.GetDirectoryName(filename);

                // Create directories on the fly (in case of restart)
                if (!Directory.Exists(FilePath))
                {
                    Directory.CreateDirectory(FilePath);
                }

                // FileMode.Create truncates an existing file, so the previous settings are
                // replaced and not merged.
                FileStream writer = new FileStream(filename, FileMode.Create);
                DataContractSerializer serializer = new DataContractSerializer(typeof(GlobalSettings), GetKnownTypes());
                serializer.WriteObject(writer, root);
                writer.Close();

            }
            catch (Exception e)
            {
                // The caller gets no signal that the write failed; only the trace output records
                // the message.
                Trace.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Loads a GlobalSettings object from an XML file
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <returns>The loaded object tree</returns>
        /// <remarks>It may be necessary to specify further Known Types in this method.</remarks>
        public static GlobalSettings LoadFromXML(string filename)
        {

            // FileMode.Open throws if the file is absent, and nothing here catches it.
            FileStream reader = new FileStream(filename, FileMode.Open);
            // The default MaxStringContentLength quota is 8192 characters; raising it to
            // Int32.MaxValue lets long string members, such as deep paths, load.
            var quotas = new XmlDictionaryReaderQuotas {MaxStringContentLength = Int32.MaxValue};
            XmlDictionaryReader xmlReader = XmlDictionaryReader.CreateTextReader(reader, quotas);
            DataContractSerializer serializer = new DataContractSerializer(typeof(GlobalSettings), GetKnownTypes());
            // Passing true makes the serializer check that the root element matches the
            // GlobalSettings contract before reading.
            GlobalSettings result = (GlobalSettings)serializer.ReadObject(xmlReader, true);
            xmlReader.Close();
            reader.Close();

            return result;
        }

        private void EnsureDirectoryExists(string directory)
        {
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Returns a list of types that are used to load or save the settings
        /// </summary>
        private static List<Type> GetKnownTypes()
        {
            // Lists GlobalSettings itself, which is enough while every stored member is a bool or
            // a string.
            return new List<Type>
            {
                typeof(GlobalSettings)
            };
        }
        /// <summary>
        /// Tries to create customDirectory; if that throws for any reason, it creates and returns
        /// defaultDirectory instead. A failure on the default path is not caught.
        /// </summary>
        private string CheckAccessOrGetDefault(string customDirectory, string defaultDirectory)
        {
            try
            {
                EnsureDirectoryExists(customDirectory);
            }
            catch
            {
                EnsureDirectoryExists(defaultDirectory);
                return defaultDirectory;
            }

            return customDirectory;
        }
    }
}
