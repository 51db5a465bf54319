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
    /// A setting missing from the file takes its value from DefaultValues (the production or the
    /// staging defaults, chosen at start). Remote collaboration, the samples repository and the
    /// connectivity checks all use the one server; without a server remote collaboration is off.
    /// The file is opened with the instance and read on the first setting asked for.
    /// </summary>
    public class RemoteConfiguration : IDisposable
    {
        public const string CollaborationServerKey = "CollaborationServer";
        public const string DocumentPasswordRequiredKey = "DocumentPasswordRequired";
        public const string RemoteCollaborationEnabledKey = "RemoteCollaborationEnabled";
        public const string SamplesRepositoryKey = "SamplesRepository";
        public const string MaxImageCacheKey = "MaxImageCache";

        /// <summary>
        /// The defaults of the production service: the samples lie in the server's folder samples/,
        /// the image cache holds up to 200 MB.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> ProductionDefaultValues = new Dictionary<string, string>
        {
            { RemoteCollaborationEnabledKey, "true" },
            { SamplesRepositoryKey, "samples/" },
            { MaxImageCacheKey, "209715200" }
        };

        /// <summary>
        /// The defaults of the staging service (the --staging switch): its samples lie in samples-staging/.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string> StagingDefaultValues = new Dictionary<string, string>
        {
            { RemoteCollaborationEnabledKey, "true" },
            { SamplesRepositoryKey, "samples-staging/" },
            { MaxImageCacheKey, "209715200" }
        };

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
        /// The values of the settings the configuration file does not set.
        /// </summary>
        public static IReadOnlyDictionary<string, string> DefaultValues { get; set; } = ProductionDefaultValues;

        /// <summary>
        /// True when a collaboration server is configured and collaboration is not switched off.
        /// </summary>
        public bool RemoteCollaborationEnabled
        {
            get
            {
                return this.CollaborationServer != null
                    && bool.TryParse(this.GetSetting(RemoteCollaborationEnabledKey), out bool enabled) && enabled;
            }
        }

        /// <summary>
        /// The address of the folder of sample documents, whose files index.txt lists: the setting, resolved
        /// below the collaboration server when relative. Without a server it is the folder Samples beside
        /// the program (a file address, which the downloader does not fetch: the download stays off).
        /// </summary>
        public string SamplesRepository
        {
            get
            {
                string value = this.GetSetting(SamplesRepositoryKey) ?? string.Empty;
                if (Uri.TryCreate(value, UriKind.Absolute, out Uri absolute))
                {
                    return absolute.AbsoluteUri;
                }
                Uri server = this.CollaborationServer;
                return server != null
                    ? new Uri(server, value).AbsoluteUri
                    : new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Samples") + Path.DirectorySeparatorChar).AbsoluteUri;
            }
        }

        /// <summary>
        /// The most bytes the cache of remote images may hold.
        /// </summary>
        public long MaxImageCache
        {
            get
            {
                return long.TryParse(this.GetSetting(MaxImageCacheKey), out long size) ? size : 0;
            }
        }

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

            if (!_settings.TryGetValue(key, out string value))
            {
                DefaultValues?.TryGetValue(key, out value);
            }
            return value;
        }
    }
}
