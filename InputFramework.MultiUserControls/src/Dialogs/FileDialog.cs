using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace InputFramework.MultiUserControls.Dialogs
{
    /// <summary>
    /// The Windows open/save file dialog with the framework's filters, shown at a given screen
    /// position (device-independent units) or centred on the app's main window.
    /// </summary>
    public class FileDialog
    {
        private readonly FileDialogMode _mode;
        private readonly string _title;
        private readonly Point? _position;
        private readonly bool _checkFileExists;

        public FileDialog(FileDialogMode mode, string title, Point? position, bool checkFileExists = true)
        {
            _mode = mode;
            _title = title;
            _position = position;
            _checkFileExists = checkFileExists;
        }

        /// <summary>
        /// Extension (without dot) added to a typed name that has none.
        /// </summary>
        public string DefaultExtension { get; set; }

        /// <summary>
        /// Whether the dialog puts the current directory back as it was before it opened.
        /// </summary>
        public bool RestoreDirectory { get; set; }

        public string InitialDirectory { get; set; }

        public string DefaultFileName { get; set; }

        public IList<FileDialogFilter> Filters { get; set; } = new List<FileDialogFilter>();

        /// <summary>
        /// 1-based index in Filters of the filter selected when the dialog opens; after
        /// ShowDialog, that of the filter the user chose.
        /// </summary>
        public int SelectedFilterIndex { get; set; } = 1;

        /// <summary>
        /// Shows the dialog and waits for the user: the chosen file's full path, or null when
        /// the user cancelled.
        /// </summary>
        public string ShowDialog()
        {
            Microsoft.Win32.FileDialog dialog;
            if (_mode == FileDialogMode.Save)
            {
                dialog = new SaveFileDialog { OverwritePrompt = true };
            }
            else
            {
                dialog = new OpenFileDialog { Multiselect = false };
            }

            dialog.Title = _title;
            dialog.CheckFileExists = _checkFileExists;
            dialog.RestoreDirectory = this.RestoreDirectory;
            dialog.InitialDirectory = this.InitialDirectory ?? string.Empty;
            dialog.FileName = this.DefaultFileName ?? string.Empty;
            dialog.DefaultExt = this.DefaultExtension ?? string.Empty;
            dialog.AddExtension = !string.IsNullOrEmpty(this.DefaultExtension);
            dialog.Filter = string.Join("|", (this.Filters ?? Enumerable.Empty<FileDialogFilter>()).Select(f => f.ToDialogFilter()));
            dialog.FilterIndex = this.SelectedFilterIndex;

            bool? result;
            if (_position.HasValue)
            {
                // The Windows dialog opens over its owner, so a small invisible owner is put at
                // the wanted position.
                var owner = new Window
                {
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Opacity = 0,
                    ShowInTaskbar = false,
                    ShowActivated = true,
                    Width = 1,
                    Height = 1,
                    Left = _position.Value.X,
                    Top = _position.Value.Y,
                    Topmost = true
                };
                owner.Show();
                try
                {
                    result = dialog.ShowDialog(owner);
                }
                finally
                {
                    owner.Close();
                }
            }
            else if (Application.Current?.MainWindow != null)
            {
                result = dialog.ShowDialog(Application.Current.MainWindow);
            }
            else
            {
                result = dialog.ShowDialog();
            }

            if (result != true)
            {
                return null;
            }

            this.SelectedFilterIndex = dialog.FilterIndex;
            return dialog.FileName;
        }
    }
}
