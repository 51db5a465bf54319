using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace InputFramework.MultiUserControls.Files
{
    /// <summary>
    /// The folder the app's file dialogs and file pages start in: the folder of the file last
    /// opened, saved or exported; and the folders the user pinned, which the file pages offer to
    /// go to (kept in PinnedFolders.xml in the app's folder under the user's application data).
    /// </summary>
    public class FavoriteFolders : INotifyPropertyChanged
    {
        private static readonly Lazy<FavoriteFolders> _instance = new Lazy<FavoriteFolders>(() => new FavoriteFolders());

        private readonly string _storagePath;
        private FavoriteFolder _currentFolder = new FavoriteFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

        private FavoriteFolders()
        {
            _storagePath = Path.Combine(JalnezoFileType.GetAppDataFolder(), "PinnedFolders.xml");
            PinnedFolders = new ObservableCollection<string>(Read(_storagePath));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public static FavoriteFolders Instance => _instance.Value;

        /// <summary>
        /// The pinned folders, in the order they were pinned.
        /// </summary>
        public ObservableCollection<string> PinnedFolders { get; }

        public FavoriteFolder CurrentFolder
        {
            get { return _currentFolder; }
            private set
            {
                _currentFolder = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CurrentFolder)));
            }
        }

        /// <summary>
        /// Makes the folder of a local file the current folder; false (nothing changes) for a
        /// URL, a bare file name or a folder that does not exist.
        /// </summary>
        public bool TrySetCurrentFolderFromPathToFile(string pathToFile)
        {
            if (string.IsNullOrWhiteSpace(pathToFile))
            {
                return false;
            }

            Uri uri;
            if (Uri.TryCreate(pathToFile, UriKind.Absolute, out uri) && !uri.IsFile)
            {
                return false;
            }

            string folder;
            try
            {
                folder = Path.GetDirectoryName(Path.GetFullPath(pathToFile));
            }
            catch (Exception e) when (e is ArgumentException || e is NotSupportedException || e is PathTooLongException)
            {
                return false;
            }

            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return false;
            }

            CurrentFolder = new FavoriteFolder(folder);
            return true;
        }
    

        /// <summary>
        /// Makes an existing folder the current folder; false (nothing changes) when it does not exist.
        /// </summary>
        public bool TrySetCurrentFolder(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            {
                return false;
            }

            CurrentFolder = new FavoriteFolder(folder);
            return true;
        }

        /// <summary>
        /// Pins the folder (once) and saves the list; false for a folder that does not exist.
        /// </summary>
        public bool PinFolder(string folder)
        {
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
            {
                return false;
            }

            folder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!PinnedFolders.Any(f => string.Equals(f, folder, StringComparison.OrdinalIgnoreCase)))
            {
                PinnedFolders.Add(folder);
                Save();
            }
            return true;
        }

        private void Save()
        {
            XmlListFile.Write(_storagePath, PinnedFolders, nameof(FavoriteFolders));
        }

        private static string[] Read(string storagePath)
        {
            return XmlListFile.Read<string>(storagePath, nameof(FavoriteFolders));
        }
    }
}
