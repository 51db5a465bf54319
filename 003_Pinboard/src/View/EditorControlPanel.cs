using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Pinboard.View
{
    /// <summary>
    /// The buttons beside an item in edit mode: done and delete are reported to the ItemEditor
    /// (FinishClicked, RemoveViewer), the font size buttons of a text are bound to the editor's
    /// InkAndTextViewModel (the DataContext it inherits). It shows while the editor is open.
    /// </summary>
    public class EditorControlPanel : UserControl
    {
        public EditorControlPanel()
        {
            var panel = new StackPanel { Orientation = Orientation.Vertical };
            var finish = new Button { Content = "\u2713", Width = 40, Height = 40, Margin = new Thickness(4) };
            finish.Click += (s, e) => FinishClicked?.Invoke(this, EventArgs.Empty);
            var remove = new Button { Content = "\u2715", Width = 40, Height = 40, Margin = new Thickness(4) };
            remove.Click += (s, e) => RemoveViewer?.Invoke(this, EventArgs.Empty);
            panel.Children.Add(finish);
            panel.Children.Add(remove);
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

        public event EventHandler FinishClicked;

        public event EventHandler RemoveViewer;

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
