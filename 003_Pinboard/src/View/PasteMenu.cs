using System.Windows;
using System.Windows.Controls;
using InputFramework.MultiUserControls.Utilities;
using InputFramework.WPFDevices;

namespace Pinboard.View
{
    /// <summary>
    /// The small menu the wall shows at a tap while the clipboard holds something it can paste:
    /// "Paste" pastes it at the tap, "×" empties the clipboard. The wall adds the menu collapsed
    /// and places it; it shows itself once it is loaded. The commands get the touching device.
    /// </summary>
    public class PasteMenu : UserControl
    {
        public PasteMenu(DelegateCommand pasteCommand, DelegateCommand clearClipboardCommand)
        {
            var paste = new Button { Content = "Paste", Padding = new Thickness(16, 8, 16, 8), FontSize = 20 };
            paste.Click += (_, __) => Run(pasteCommand);
            var clear = new Button { Content = "\u00D7", Padding = new Thickness(12, 8, 12, 8), FontSize = 20, Margin = new Thickness(4, 0, 0, 0) };
            clear.Click += (_, __) => Run(clearClipboardCommand);

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(paste);
            panel.Children.Add(clear);
            Content = panel;

            Loaded += (_, __) => Visibility = Visibility.Visible;
        }

        private static void Run(DelegateCommand command)
        {
            var parameter = new CommandParameterObject(UserContext.CurrentDevice, null);
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
