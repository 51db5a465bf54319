using System;
using System.ComponentModel;
using System.IO;

namespace InputFramework.MultiUserControls.Files
{
    /// <summary>
    /// The folder the app's file dialogs and file pages start in: the folder of the file last
    /// opened, saved or exported.
    /// </summary>
    public class FavoriteFolders : INotifyPropertyChanged
    {
        private static readonly Lazy<FavoriteFolders> _instance = new Lazy<FavoriteFolders>(() => new FavoriteFolders());

        private FavoriteFolder _currentFolder = new FavoriteFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

        public event PropertyChangedEventHandler PropertyChanged;

        public static FavoriteFolders Instance => _instance.Value;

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
    }
}
