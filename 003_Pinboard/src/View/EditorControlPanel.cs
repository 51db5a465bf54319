using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Pinboard.View
{
    /// <summary>
    /// The buttons beside an item in edit mode, bound to the editor's InkAndTextViewModel
    /// (the DataContext it inherits): done, delete, and for text the font size. It shows while
    /// the editor is open.
    /// </summary>
    public class EditorControlPanel : UserControl
    {
        public EditorControlPanel()
        {
            var panel = new StackPanel { Orientation = Orientation.Vertical };
            panel.Children.Add(CreateButton("\u2713", nameof(InkAndTextViewModel.ExitEditMode)));
            panel.Children.Add(CreateButton("\u2715", nameof(InkAndTextViewModel.RemoveItem)));
            var larger = CreateButton("A+", nameof(InkAndTextViewModel.IncreaseFontSize));
            var smaller = CreateButton("A-", nameof(InkAndTextViewModel.DecreaseFontSize));
            var textVisibility = new Binding(nameof(InkAndTextViewModel.IsTextItem)) { Converter = new BooleanToVisibilityConverter() };
            larger.SetBinding(VisibilityProperty, textVisibility);
            smaller.SetBinding(VisibilityProperty, textVisibility);
            panel.Children.Add(larger);
            panel.Children.Add(smaller);
            Content = panel;
            Visibility = Visibility.Collapsed;
        }

        public void Open()
        {
            Visibility = Visibility.Visible;
        }

        public void Close()
        {
            Visibility = Visibility.Collapsed;
        }

        private static Button CreateButton(string label, string commandPath)
        {
            var button = new Button { Content = label, Width = 40, Height = 40, Margin = new Thickness(4) };
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            return button;
        }
    }
}
