using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages;
using InputFramework.MultiUserControls.Resources.i18n;
using InputFramework.MultiUserControls.Utilities;

namespace RemoteCollaboration
{
    /// <summary>
    /// The app menu's share page: the document's title (pre-filled by PreFillTitleFunc each time the page
    /// opens) and an optional password; Share runs the data context's ShareSession command with a
    /// CommandParameterObject whose Target is the password and whose ParameterObject is the title.
    /// </summary>
    public class ShareContent : AppMenuContentPage
    {
        private readonly System.Windows.Controls.TextBox _title = new System.Windows.Controls.TextBox();
        private readonly PasswordBox _password = new PasswordBox();

        public ShareContent()
        {
            var share = new System.Windows.Controls.Button { Content = CommonTx.Menu_Share };
            share.SetBinding(System.Windows.Controls.Primitives.ButtonBase.CommandProperty, new Binding("ShareSession"));
            share.Click += (s, e) => share.CommandParameter = new CommandParameterObject(null, _password.Password, _title.Text);
            var close = new System.Windows.Controls.Button { Content = "×" };
            close.Click += (s, e) => CloseClicked?.Invoke(this, EventArgs.Empty);

            var panel = new StackPanel();
            panel.Children.Add(close);
            panel.Children.Add(new TextBlock { Text = CommonTx.ShareContent_Label_Title });
            panel.Children.Add(_title);
            panel.Children.Add(new TextBlock { Text = CommonTx.ShareContent_Label_Password_optional });
            panel.Children.Add(_password);
            panel.Children.Add(share);
            Content = panel;

            Activating += (s, e) => _title.Text = PreFillTitleFunc?.Invoke() ?? string.Empty;
        }

        /// <summary>
        /// Raised when the user closes the page without sharing.
        /// </summary>
        public event EventHandler CloseClicked;

        public Func<string> PreFillTitleFunc { get; set; }
    }
}

namespace RemoteCollaboration.View
{
    // Pinboard's view model manager imports this namespace and uses no type from it; a namespace exists in an
    // assembly only through a type, so it holds one internal placeholder type, used by nothing.
    internal static class NamespacePlaceholder
    {
    }
}
