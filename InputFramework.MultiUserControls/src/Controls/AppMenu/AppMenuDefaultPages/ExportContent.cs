/*
 * Adds a format list to the Save As page and ties the chosen format to three things: the extension
 * given to the name, the patterns that filter the file list, and the shared last-export choice.
 * SelectedType, the list's selection and AppMenuCommonSettings are kept in step through
 * OnSelectedTypeChanged. Opening the page restores the remembered format by its display name.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using InputFramework.MultiUserControls.Dialogs;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// The Export page: the formats (ExportOptions; SelectedType is the index of the one chosen, at first the one
    /// last exported to) and, like Save as, a name in the current folder that gets the format's extension. The
    /// files listed are those of the chosen format. The format chosen is remembered for the next export.
    /// </summary>
    public class ExportContent : SaveAsContent
    {
        public static readonly DependencyProperty ExportOptionsProperty =
            DependencyProperty.Register("ExportOptions", typeof(ObservableCollection<FileDialogFilter>), typeof(ExportContent),
                new PropertyMetadata(null, (d, e) => ((ExportContent)d)._formats.ItemsSource = (ObservableCollection<FileDialogFilter>)e.NewValue));

        public static readonly DependencyProperty SelectedTypeProperty =
            DependencyProperty.Register("SelectedType", typeof(int), typeof(ExportContent),
                new PropertyMetadata(0, (d, e) => ((ExportContent)d).OnSelectedTypeChanged()));

        private readonly System.Windows.Controls.ListBox _formats = new System.Windows.Controls.ListBox { DisplayMemberPath = nameof(FileDialogFilter.DisplayName), Margin = new Thickness(4) };

        public ExportContent()
        {
            this._formats.SelectionChanged += (_, __) =>
            {
                // Rebinding or clearing the list sets SelectedIndex to -1. Skipping that value
                // keeps the last chosen type instead of switching to an invalid one.
                if (this._formats.SelectedIndex >= 0)
                {
                    this.SelectedType = this._formats.SelectedIndex;
                }
            };
            DockPanel.SetDock(this._formats, Dock.Top);
            // Inserting at position 1 rather than adding keeps the page's last child, the one the
            // DockPanel fills, as it was.
            this.Body.Children.Insert(1, this._formats);
        }

        public ObservableCollection<FileDialogFilter> ExportOptions
        {
            get { return (ObservableCollection<FileDialogFilter>)this.GetValue(ExportOptionsProperty); }
            set { this.SetValue(ExportOptionsProperty, value); }
        }

        public int SelectedType
        {
            get { return (int)this.GetValue(SelectedTypeProperty); }
            set { this.SetValue(SelectedTypeProperty, value); }
        }

        private FileDialogFilter SelectedOption =>
            this.ExportOptions != null && this.SelectedType >= 0 && this.SelectedType < this.ExportOptions.Count ? this.ExportOptions[this.SelectedType] : null;

        public override void OnActivate()
        {
            FileDialogFilter last = AppMenuCommonSettings.Instance.LastExportOption;
            if (last != null && this.ExportOptions != null)
            {
                for (int index = 0; index < this.ExportOptions.Count; index++)
                {
                    // Formats are matched by DisplayName rather than by reference, so an equal
                    // option from another collection still matches. The loop does not stop at the
                    // first match, so the last match wins.
                    if (this.ExportOptions[index].DisplayName == last.DisplayName)
                    {
                        this.SelectedType = index;
                    }
                }
            }
            // Setting SelectedType to its current value raises no change callback, so the list
            // selection is synced here as well.
            this._formats.SelectedIndex = this.SelectedType;
            // This is called after the format is settled, so the opening work of the base pages
            // sees the chosen format.
            base.OnActivate();
        }

        protected override string GetExtension()
        {
            // When no format is chosen, there is no extension to append.
            return this.SelectedOption?.DefaultExtension ?? string.Empty;
        }

        protected override string[] GetPatterns()
        {
            // Unlike the base, these parts are not trimmed. When no format is chosen, the base
            // patterns from Filters apply.
            return this.SelectedOption != null ? this.SelectedOption.Pattern.Split(';') : base.GetPatterns();
        }

        private void OnSelectedTypeChanged()
        {
            if (this.SelectedOption != null)
            {
                // An out-of-range type leaves the remembered format unchanged.
                AppMenuCommonSettings.Instance.LastExportOption = this.SelectedOption;
            }
            // Setting the list selection raises SelectionChanged with the same index. SelectedType
            // then does not change, so the chain of calls stops here.
            this._formats.SelectedIndex = this.SelectedType;
            this.UpdateFileInformations();
        }
    }
}
