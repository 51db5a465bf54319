using System;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// The file a page's user chose: a path, or a document URL for an online document.
    /// </summary>
    public class FileSelectedEventArgs : EventArgs
    {
        public FileSelectedEventArgs(string fileName)
        {
            this.FileName = fileName;
        }

        public string FileName { get; }
    }
}
