using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace Localization
{
    /// <summary>
    /// The user's start-up choices that must be known before the settings of the application are read: the
    /// language of the user interface and whether the window opens as a wall window. They are kept in the
    /// XML file FilePath and written on every change.
    /// </summary>
    public class LibConfig
    {
        private static LibConfig _instance;

        private string _uiCulture;
        private bool _useWallWindow;

        public LibConfig(string filePath)
        {
            this.FilePath = filePath;
            if (File.Exists(filePath))
            {
                try
                {
                    XElement root = XDocument.Load(filePath).Root;
                    _uiCulture = (string)root?.Element(nameof(UiCulture));
                    _useWallWindow = (bool?)root?.Element(nameof(UseWallWindow)) ?? false;
                }
                catch (Exception e)
                {
                    // A damaged file leaves the defaults; the next change writes a new one.
                    Trace.TraceWarning("LibConfig: cannot read " + filePath + ": " + e.Message);
                }
            }
        }

        public static LibConfig Instance
        {
            get
            {
                return _instance ?? (_instance = new LibConfig(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "galrotix", "pinboard", "LibConfig.xml")));
            }
        }

        public string FilePath { get; }

        /// <summary>
        /// The name of the chosen user interface culture; null or empty: the system's.
        /// </summary>
        public string UiCulture
        {
            get { return _uiCulture; }
            set
            {
                _uiCulture = value;
                this.Save();
            }
        }

        public bool UseWallWindow
        {
            get { return _useWallWindow; }
            set
            {
                _useWallWindow = value;
                this.Save();
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(this.FilePath));
            new XDocument(new XElement("LibConfig",
                new XElement(nameof(UiCulture), _uiCulture ?? string.Empty),
                new XElement(nameof(UseWallWindow), _useWallWindow))).Save(this.FilePath);
        }
    }
}
