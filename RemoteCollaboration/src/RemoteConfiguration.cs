using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace RemoteCollaboration
{
    /// <summary>
    /// The remote collaboration settings, read from the configuration file ConfigFileName in the
    /// user's settings folder (&lt;ApplicationData&gt;/galrotix/RemoteCollaboration; a rooted
    /// ConfigFileName is used as it is), in the appSettings form:
    ///   &lt;configuration&gt;&lt;appSettings&gt;
    ///     &lt;add key="CollaborationServer" value="https://server/" /&gt;
    ///     &lt;add key="DocumentPasswordRequired" value="true" /&gt;
    ///   &lt;/appSettings&gt;&lt;/configuration&gt;
    /// There is no built-in server address: without the setting CollaborationServer is null.
    /// The file is opened with the instance and read on the first setting asked for.
    /// </summary>
    public class RemoteConfiguration : IDisposable
    {
        public const string CollaborationServerKey = "CollaborationServer";
        public const string DocumentPasswordRequiredKey = "DocumentPasswordRequired";

        public static readonly string ConfigFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "galrotix", "RemoteCollaboration");

        private Stream _configStream;
        private Dictionary<string, string> _settings;

        public RemoteConfiguration()
        {
            string path = Path.Combine(ConfigFolder, ConfigFileName);
            if (File.Exists(path))
            {
                _configStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
        }

        public static string ConfigFileName { get; set; } = "Remote.config";

        /// <summary>
        /// The base address of the collaboration server, or null when none is configured.
        /// </summary>
        public Uri CollaborationServer
        {
            get
            {
                string value = this.GetSetting(CollaborationServerKey);
                if (string.IsNullOrWhiteSpace(value))
                {
                    return null;
                }

                // A base address ends in '/', so relative paths are resolved below it.
                return new Uri(value.EndsWith("/") ? value : value + "/", UriKind.Absolute);
            }
        }

        /// <summary>
        /// Whether shared documents must have a password; false unless configured.
        /// </summary>
        public bool DocumentPasswordRequired
        {
            get
            {
                return bool.TryParse(this.GetSetting(DocumentPasswordRequiredKey), out bool required) && required;
            }
        }

        public void Dispose()
        {
            _configStream?.Dispose();
            _configStream = null;
        }

        private string GetSetting(string key)
        {
            if (_settings == null)
            {
                _settings = new Dictionary<string, string>();
                if (_configStream != null)
                {
                    var appSettings = XDocument.Load(_configStream).Root?.Element("appSettings");
                    foreach (var add in appSettings?.Elements("add") ?? Enumerable.Empty<XElement>())
                    {
                        _settings[(string)add.Attribute("key")] = (string)add.Attribute("value");
                    }
                }
            }

            _settings.TryGetValue(key, out string value);
            return value;
        }
    }
}
