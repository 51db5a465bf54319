using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// The Save as page: a name (at first the document's name) saved into the current folder with the extension of
    /// the first filter, or an existing file of the folder chosen to be overwritten; both raise FileSelected with
    /// the full path. Title is the page's heading.
    /// </summary>
    public class SaveAsContent : AppMenuFileDialogPage
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(SaveAsContent),
                new PropertyMetadata(null, (d, e) => ((SaveAsContent)d)._title.Text = (string)e.NewValue));

        private readonly TextBlock _title = new TextBlock { FontSize = 16, Margin = new Thickness(4) };
        private readonly System.Windows.Controls.TextBox _name = new System.Windows.Controls.TextBox { Margin = new Thickness(4) };

        public SaveAsContent()
        {
            var save = new Button { Content = new Icons { Icon = IconSet.Save, FontSize = 20 }, Margin = new Thickness(2) };
            save.Click += (_, __) => this.SaveUnderName();
            var nameRow = new DockPanel();
            DockPanel.SetDock(save, Dock.Right);
            nameRow.Children.Add(save);
            nameRow.Children.Add(this._name);
            DockPanel.SetDock(this._title, Dock.Top);
            DockPanel.SetDock(nameRow, Dock.Top);
            this.Body.Children.Insert(0, nameRow);
            this.Body.Children.Insert(0, this._title);
        }

        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        public override void OnActivate()
        {
            base.OnActivate();
            this._name.Text = this.SessionViewModel?.SessionStorageName ?? string.Empty;
        }

        /// <summary>
        /// The extension the page gives a name without one, e.g. ".pinboard".
        /// </summary>
        protected virtual string GetExtension()
        {
            return this.Filters?.FirstOrDefault()?.DefaultExtension ?? string.Empty;
        }

        private void SaveUnderName()
        {
            string name = this._name.Text.Trim();
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return;
            }
            string extension = this.GetExtension();
            if (extension.Length > 0 && !extension.StartsWith("."))
            {
                extension = "." + extension;
            }
            if (!name.EndsWith(extension, System.StringComparison.OrdinalIgnoreCase))
            {
                name += extension;
            }
            this.RaiseFileSelected(Path.Combine(this.CurrentFolder, name));
        }
    }
}
