using System;
using System.IO;

namespace InputFramework.MultiUserControls.Files
{
    /// <summary>
    /// A folder the file pages start in.
    /// </summary>
    public class FavoriteFolder
    {
        public FavoriteFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>
        /// The folder's path while it exists, else the user's documents folder.
        /// </summary>
        public string GetValidPathOrDefault()
        {
            return !string.IsNullOrEmpty(Path) && Directory.Exists(Path)
                ? Path
                : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }
    }
}
