/*
 * Shows a modal message box built from WPF controls without making the caller wait for it. Show
 * queues ShowDialog on the application's dispatcher and returns a task that the dialog's result
 * completes. ShowDialog adds one button per choice from GetChoices; a click stores that choice in
 * a captured local and closes the window.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace InputFramework.MultiUserControls.Dialogs
{
    /// <summary>
    /// A message box that is awaited instead of blocking the caller, optionally centred on a
    /// screen point (e.g. where the user dropped something).
    /// </summary>
    public static class AwaitableMessageBox
    {
        public static Task<MessageBoxResult> Show(string message, string title, MessageBoxButton buttons, MessageBoxImage image, Point? center = null)
        {
            var completion = new TaskCompletionSource<MessageBoxResult>();
            // BeginInvoke queues the call rather than running it, so Show returns before the
            // dialog appears, even when it is called on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                completion.SetResult(ShowDialog(message, title, buttons, image, center));
            }));
            return completion.Task;
        }

        private static MessageBoxResult ShowDialog(string message, string title, MessageBoxButton buttons, MessageBoxImage image, Point? center)
        {
            // This is the result when the window is closed without a button, e.g. by its title-bar
            // close box: No for YesNo, OK for OK, and Cancel for OKCancel and YesNoCancel.
            MessageBoxResult result = buttons == MessageBoxButton.YesNo ? MessageBoxResult.No
                : buttons == MessageBoxButton.OK ? MessageBoxResult.OK : MessageBoxResult.Cancel;

            // With a centre point the placement is Manual, so the Left and Top set in the Loaded
            // handler are kept; otherwise WPF centres the window over the main window.
            var window = new Window
            {
                Title = title,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStyle = WindowStyle.ToolWindow,
                ShowInTaskbar = false,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = center.HasValue ? WindowStartupLocation.Manual : WindowStartupLocation.CenterOwner
            };

            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(0, 0, 0, 16) });
            var buttonRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (MessageBoxResult choice in GetChoices(buttons))
            {
                // The caption is the enum name, e.g. "Yes", and the buttons appear left to right
                // in the order GetChoices returns them.
                var button = new Button { Content = choice.ToString(), MinWidth = 72, Margin = new Thickness(8, 0, 0, 0) };
                button.Click += (_, __) =>
                {
                    result = choice;
                    window.Close();
                };
                buttonRow.Children.Add(button);
            }
            panel.Children.Add(buttonRow);
            window.Content = panel;

            if (center.HasValue)
            {
                window.Loaded += (_, __) =>
                {
                    // The actual size is known only after layout, hence Loaded. E.g. a 300 by 150
                    // window centred on (800, 600) gets Left 650 and Top 525.
                    window.Left = center.Value.X - window.ActualWidth / 2;
                    window.Top = center.Value.Y - window.ActualHeight / 2;
                };
            }

            // Warning and Error share their values with Exclamation, Hand and Stop, so those
            // images also play the sound.
            if (image == MessageBoxImage.Warning || image == MessageBoxImage.Error)
            {
                System.Media.SystemSounds.Exclamation.Play();
            }

            // This runs a nested dispatcher loop until the window closes; by then result holds the
            // clicked choice or the default.
            window.ShowDialog();
            return result;
        }

        private static MessageBoxResult[] GetChoices(MessageBoxButton buttons)
        {
            switch (buttons)
            {
                case MessageBoxButton.OKCancel:
                    return new[] { MessageBoxResult.OK, MessageBoxResult.Cancel };
                case MessageBoxButton.YesNo:
                    return new[] { MessageBoxResult.Yes, MessageBoxResult.No };
                case MessageBoxButton.YesNoCancel:
                    return new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel };
                default:
                    // This case covers OK and any other value, which gets a single OK button.
                    return new[] { MessageBoxResult.OK };
            }
        }
    }
}
