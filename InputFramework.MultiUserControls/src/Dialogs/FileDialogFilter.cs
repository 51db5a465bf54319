using System.Linq;
using System.Windows.Media;
using InputFramework.MultiUserControls.Controls;

namespace InputFramework.MultiUserControls.Dialogs
{
    /// <summary>
    /// One file type a file dialog offers: an id the app knows it by, the label shown, the
    /// pattern ("*.jpg; *.jpeg") and the icon and colour the app menu shows it with.
    /// </summary>
    public class FileDialogFilter
    {
        public FileDialogFilter(string id, string displayName, string pattern, IconSet icon = IconSet.None, Brush brush = null)
        {
            this.Id = id;
            this.DisplayName = displayName;
            this.Pattern = pattern;
            this.Icon = icon;
            this.Brush = brush;
        }

        public string Id { get; }

        public string DisplayName { get; }

        public string Pattern { get; }

        public IconSet Icon { get; }

        public Brush Brush { get; }

        /// <summary>
        /// The extension of the pattern's first entry without "*.", e.g. "jpg" for
        /// "*.jpg; *.jpeg".
        /// </summary>
        public string DefaultExtension
        {
            get
            {
                string first = this.Pattern.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.Length > 0) ?? string.Empty;
                int dot = first.LastIndexOf('.');
                return dot >= 0 ? first.Substring(dot + 1) : first;
            }
        }

        /// <summary>
        /// The filter in the form of the Windows file dialogs: "label|pattern".
        /// </summary>
        internal string ToDialogFilter()
        {
            string pattern = string.Join(";", this.Pattern.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0));
            return this.DisplayName + "|" + pattern;
        }

        public override string ToString()
        {
            return this.Id;
        }
    }
}
