/*
 * Shows a session's thumbnail above its display name; both are bound by property name, and
 * SessionViewModel's change callback makes the view model this control's DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using InputFramework.MultiUserControls.ViewModel;

namespace InputFramework.MultiUserControls.Controls.AppMenu.AppMenuDefaultPages
{
    /// <summary>
    /// The title of the wall's app menu: the document's thumbnail and name.
    /// </summary>
    public class ThumbnailContent : UserControl
    {
        /// <summary>
        /// Setting SessionViewModel replaces the DataContext, so both bindings resolve against the
        /// new session and override any DataContext inherited from a parent; null leaves the image
        /// and name empty.
        /// </summary>
        public static readonly DependencyProperty SessionViewModelProperty =
            DependencyProperty.Register("SessionViewModel", typeof(SessionViewModelBase), typeof(ThumbnailContent),
                new PropertyMetadata(null, (d, e) => ((ThumbnailContent)d).DataContext = e.NewValue));

        public ThumbnailContent()
        {
            var image = new Image { Height = 90, Margin = new Thickness(4) };
            // These bindings have no explicit source and read from the DataContext; they update
            // only when the view model raises change notifications for these property names.
            image.SetBinding(Image.SourceProperty, new Binding(nameof(SessionViewModelBase.Thumbnail)));
            // Long names are cut with an ellipsis instead of wrapping, so the name stays one line
            // high.
            var name = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(4) };
            name.SetBinding(TextBlock.TextProperty, new Binding(nameof(SessionViewModelBase.SessionDisplayName)));
            var panel = new StackPanel();
            panel.Children.Add(image);
            panel.Children.Add(name);
            this.Content = panel;
        }

        public SessionViewModelBase SessionViewModel
        {
            get { return (SessionViewModelBase)this.GetValue(SessionViewModelProperty); }
            set { this.SetValue(SessionViewModelProperty, value); }
        }
    }
}
