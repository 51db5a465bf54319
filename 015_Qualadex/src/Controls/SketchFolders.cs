using System.IO;

namespace Qualadex.Controls
{
    /// <summary>
    /// The folder the file dialogs start in: the folder of the last file the user picked.
    /// </summary>
    public class SketchFolders
    {
        public string CurrentFolder { get; private set; }

        public bool TrySetCurrentFolderFromPathToFile(string path)
        {
            string folder = string.IsNullOrEmpty(path) ? null : Path.GetDirectoryName(path);
            if (folder == null || !Directory.Exists(folder))
            {
                return false;
            }
            this.CurrentFolder = folder;
            return true;
        }
    }
}
