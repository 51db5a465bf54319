using System.Windows;
using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// The Open page: the documents of the current folder (a choice raises FileSelected) and, when the app works
    /// with online documents, the part that opens one by its id (OpenOnlineViewModel, shown by its own template).
    /// </summary>
    public class OpenContent : AppMenuFileDialogPage
    {
        public static readonly DependencyProperty OpenOnlineViewModelProperty =
            DependencyProperty.Register("OpenOnlineViewModel", typeof(object), typeof(OpenContent),
                new PropertyMetadata(null, (d, e) => ((OpenContent)d)._online.Content = e.NewValue));

        private readonly ContentControl _online = new ContentControl();

        public OpenContent()
        {
            DockPanel.SetDock(this._online, Dock.Top);
            this.Body.Children.Insert(0, this._online);
        }

        public object OpenOnlineViewModel
        {
            get { return this.GetValue(OpenOnlineViewModelProperty); }
            set { this.SetValue(OpenOnlineViewModelProperty, value); }
        }
    }
}
