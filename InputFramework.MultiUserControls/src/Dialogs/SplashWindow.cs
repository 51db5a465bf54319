/*
 * Lays the splash content, a message line and a hidden edition line over one another in one grid
 * cell. When several rolling messages are set, a two-second timer keeps changing the message. A
 * stopwatch started when the window loads lets Close(TimeSpan) keep the window open for a minimum
 * time through a second timer, and closing the window stops both timers. Both timers belong to the
 * window's dispatcher, so the methods must be called on the window's own thread.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace InputFramework.MultiUserControls.Dialogs
{
    /// <summary>
    /// A borderless splash screen: the app's splash content with a loading message over it that cycles
    /// through a set of rolling messages, and the licence edition in the bottom right corner.
    /// Meant to run on its own thread (<see cref="ThreadedWindowHandle{T}"/>).
    /// </summary>
    public class SplashWindow : Window
    {
        private static readonly TimeSpan RollingMessageInterval = TimeSpan.FromSeconds(2);

        private readonly TextBlock messageText;
        private readonly TextBlock editionText;
        private readonly DispatcherTimer rollingTimer;
        /// <summary>
        /// This is started on Loaded rather than at construction, so the minimum display time
        /// counts from when the window is laid out; until then Elapsed stays zero.
        /// </summary>
        private readonly Stopwatch displayTime = new Stopwatch();
        /// <summary>
        /// Never null, because UpdateRollingMessages replaces null with an empty array.
        /// </summary>
        private string[] rollingMessages = new string[0];
        private int rollingIndex;
        /// <summary>
        /// Null until Close(TimeSpan) has to wait; each new wait replaces the earlier timer.
        /// </summary>
        private DispatcherTimer closeTimer;

        public SplashWindow(object content, string[] rollingMessages, Thickness messageMargin, TextAlignment alignment)
        {
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ShowInTaskbar = false;
            this.Topmost = true;

            this.messageText = new TextBlock
            {
                Margin = messageMargin,
                TextAlignment = alignment,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Top,
                TextWrapping = TextWrapping.Wrap,
                FontSize = 16,
                Foreground = Brushes.DimGray,
            };

            this.editionText = new TextBlock
            {
                Margin = new Thickness(0, 0, 12, 8),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                FontSize = 12,
                Foreground = Brushes.Gray,
                Visibility = Visibility.Collapsed,
            };

            // Children of a grid without rows or columns share one cell, and later children draw
            // above earlier ones, so both texts sit over the content.
            Grid root = new Grid();
            root.Children.Add(new ContentControl { Content = content, Focusable = false });
            root.Children.Add(this.messageText);
            root.Children.Add(this.editionText);
            this.Content = root;

            // Created stopped; UpdateRollingMessages starts it only when there is more than one
            // message.
            this.rollingTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher) { Interval = RollingMessageInterval };
            this.rollingTimer.Tick += (s, e) => this.ShowNextRollingMessage();

            this.Loaded += (s, e) => this.displayTime.Start();
            // Stops both timers so that neither keeps ticking on a closed window.
            this.Closed += (s, e) =>
            {
                this.rollingTimer.Stop();
                if (this.closeTimer != null)
                {
                    this.closeTimer.Stop();
                }
            };

            this.UpdateRollingMessages(rollingMessages);
        }

        /// <summary>
        /// Shows <paramref name="message"/> and stops the rolling messages.
        /// </summary>
        public void SetLoadingMessage(string message)
        {
            // Stopping the timer first means no later tick replaces this message with a rolling
            // one.
            this.rollingTimer.Stop();
            this.messageText.Text = message;
        }

        /// <summary>
        /// Replaces the rolling messages: shows the first at once and, if there are several, cycles through them.
        /// </summary>
        public void UpdateRollingMessages(string[] messages)
        {
            this.rollingTimer.Stop();
            this.rollingMessages = messages ?? new string[0];
            this.rollingIndex = 0;
            // The index and the text reset together, so the next tick shows the second message.
            // E.g. A, B, C shows A, then B, C and A again, two seconds apart.
            this.messageText.Text = this.rollingMessages.Length > 0 ? this.rollingMessages[0] : string.Empty;

            if (this.rollingMessages.Length > 1)
            {
                this.rollingTimer.Start();
            }
        }

        /// <summary>
        /// Shows the licence edition.
        /// </summary>
        public void UpdateEdition(string edition)
        {
            this.editionText.Text = edition;
            // A null or empty edition hides the line again.
            this.editionText.Visibility = string.IsNullOrEmpty(edition) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Closes the splash screen once it has been shown for at least <paramref name="minimumDisplayDuration"/>.
        /// </summary>
        public void Close(TimeSpan minimumDisplayDuration)
        {
            // E.g. a 3 s minimum after 1.2 s on screen leaves 1.8 s to wait; after 4 s the
            // remainder is negative and the window closes at once. A window that never loaded
            // waits the full minimum.
            TimeSpan remaining = minimumDisplayDuration - this.displayTime.Elapsed;
            if (remaining <= TimeSpan.Zero)
            {
                this.Close();
                return;
            }

            if (this.closeTimer != null)
            {
                this.closeTimer.Stop();
            }

            this.closeTimer = new DispatcherTimer(DispatcherPriority.Normal, this.Dispatcher) { Interval = remaining };
            this.closeTimer.Tick += (s, e) =>
            {
                // Stopped first so that the tick fires only once.
                this.closeTimer.Stop();
                this.Close();
            };
            this.closeTimer.Start();
        }

        private void ShowNextRollingMessage()
        {
            // The modulo wraps back to the first message. The length is above one here, because
            // the timer runs only when there are several messages.
            this.rollingIndex = (this.rollingIndex + 1) % this.rollingMessages.Length;
            this.messageText.Text = this.rollingMessages[this.rollingIndex];
        }
    }
}
