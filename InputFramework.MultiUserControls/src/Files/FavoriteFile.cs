using System;
using InputFramework.MultiUserControls.Controls;

namespace InputFramework.MultiUserControls.Files
{
    /// <summary>
    /// One entry of the recent files: a local path or a document URL, the title shown for it (the
    /// file name when it has none), its icon and when it was last used.
    /// </summary>
    public class FavoriteFile
    {
        public string Path { get; set; }

        public string Title { get; set; }

        public IconSet Icon { get; set; }

        public DateTime LastUsed { get; set; }

        public override string ToString()
        {
            return Title ?? Path;
        }
    }
}
