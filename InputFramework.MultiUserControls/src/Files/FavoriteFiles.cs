using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using InputFramework.MultiUserControls.Controls;

namespace InputFramework.MultiUserControls.Files
{
    /// <summary>
    /// The app's recent files, most recent first, kept in RecentFiles.xml in the app's folder
    /// under the user's application data.
    /// </summary>
    public class FavoriteFiles
    {
        /// <summary>
        /// The list keeps at most this many files; older ones drop out.
        /// </summary>
        public const int MaxRecentFiles = 20;

        private static readonly Lazy<FavoriteFiles> _instance = new Lazy<FavoriteFiles>(() => new FavoriteFiles(Path.Combine(JalnezoFileType.GetAppDataFolder(), "RecentFiles.xml")));

        private readonly string _storagePath;

        public FavoriteFiles(string storagePath)
        {
            _storagePath = storagePath;
            RecentFiles = new ObservableCollection<FavoriteFile>(Read(storagePath));
        }

        public static FavoriteFiles Instance => _instance.Value;

        public ObservableCollection<FavoriteFile> RecentFiles { get; }

        /// <summary>
        /// Puts the file first in the list (an entry with the same path moves up and takes the
        /// new title and icon) and saves the list.
        /// </summary>
        public void AddRecentFile(string path, string title = null, IconSet icon = IconSet.None)
        {
            FavoriteFile existing = RecentFiles.FirstOrDefault(f => string.Equals(f.Path, path, StringComparison.OrdinalIgnoreCase));
            if (existing != null)
            {
                RecentFiles.Remove(existing);
            }

            RecentFiles.Insert(0, new FavoriteFile
            {
                Path = path,
                Title = title ?? System.IO.Path.GetFileNameWithoutExtension(path),
                Icon = icon,
                LastUsed = DateTime.Now
            });

            while (RecentFiles.Count > MaxRecentFiles)
            {
                RecentFiles.RemoveAt(RecentFiles.Count - 1);
            }

            Save();
        }

        /// <summary>
        /// Writes the list; a failure to write is traced and the list stays in memory.
        /// </summary>
        public void Save()
        {
            XmlListFile.Write(_storagePath, RecentFiles, nameof(FavoriteFiles));
        }

        private static FavoriteFile[] Read(string storagePath)
        {
            return XmlListFile.Read<FavoriteFile>(storagePath, nameof(FavoriteFiles));
        }
    }
}
