using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// The Help page: the app's product name, version and copyright as its assembly states them.
    /// </summary>
    public class HelpAboutContent : AppMenuContentPage
    {
        private readonly TextBlock _text = new TextBlock { Margin = new Thickness(8), TextWrapping = TextWrapping.Wrap };

        public HelpAboutContent()
        {
            this.Content = this._text;
        }

        public override void OnActivate()
        {
            base.OnActivate();
            Assembly assembly = Assembly.GetEntryAssembly();
            // The entry assembly can be null; the page then shows empty text instead of failing.
            if (assembly == null)
            {
                this._text.Text = string.Empty;
                return;
            }
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(assembly.Location);
            this._text.Text = $"{info.ProductName ?? assembly.GetName().Name}\n{info.ProductVersion ?? assembly.GetName().Version.ToString()}\n{info.LegalCopyright}";
        }
    }
}
