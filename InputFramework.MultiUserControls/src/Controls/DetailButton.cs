using System.Windows;
using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A full-width button that leads to a detail step (e.g. the insights of a workspace): its content on the
    /// left, an arrow on the right.
    /// </summary>
    public class DetailButton : Button
    {
        public DetailButton()
        {
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            var arrow = new FrameworkElementFactory(typeof(Icons));
            arrow.SetValue(Icons.IconProperty, IconSet.ArrowRight);
            arrow.SetValue(DockPanel.DockProperty, Dock.Right);
            arrow.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.SetValue(FrameworkElement.MarginProperty, new Thickness(8, 6, 8, 6));
            dock.AppendChild(arrow);
            dock.AppendChild(content);
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.AppendChild(dock);
            this.Template = new ControlTemplate(typeof(DetailButton)) { VisualTree = border };
        }
    }
}
