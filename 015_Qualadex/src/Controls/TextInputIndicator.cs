using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using InputFramework.WPFDevices;

namespace Qualadex.Controls
{
    /// <summary>
    /// Blinking text caret shown where a user double-tapped with the mouse, in the user's pen colour.
    /// Positions are inner canvas coordinates: ViewTransform must be the ink canvas's inner transform.
    /// </summary>
    public class TextInputIndicator : Canvas
    {
        private const int BlinkCount = 10;
        private static readonly TimeSpan BlinkInterval = TimeSpan.FromMilliseconds(500);

        private readonly Rectangle _caret;
        private readonly DispatcherTimer _blinkTimer;
        private int _blinks;

        public TextInputIndicator()
        {
            this.IsHitTestVisible = false;
            _caret = new Rectangle
            {
                Width = 3,
                Height = 40,
                Visibility = Visibility.Collapsed
            };
            this.Children.Add(_caret);

            _blinkTimer = new DispatcherTimer { Interval = BlinkInterval };
            _blinkTimer.Tick += this.OnBlinkTimerTick;
        }

        /// <summary>
        /// The user whose double tap started the indicator.
        /// </summary>
        public InteractingUser User { get; set; }

        public Transform ViewTransform
        {
            get { return this.RenderTransform; }
            set { this.RenderTransform = value; }
        }

        public bool IsRunning => _blinkTimer.IsEnabled;

        /// <summary>
        /// Shows the caret at the position (its top left corner) and lets it blink a few times; without a colour it is black.
        /// </summary>
        public void StartNow(Point position, Color? color)
        {
            _caret.Fill = new SolidColorBrush(color ?? Colors.Black);
            SetLeft(_caret, position.X);
            SetTop(_caret, position.Y - _caret.Height / 2);
            _caret.Visibility = Visibility.Visible;
            _blinks = 0;
            _blinkTimer.Stop();
            _blinkTimer.Start();
        }

        public void Stop()
        {
            _blinkTimer.Stop();
            _caret.Visibility = Visibility.Collapsed;
            this.User = null;
        }

        private void OnBlinkTimerTick(object sender, EventArgs e)
        {
            _blinks++;
            if (_blinks >= BlinkCount * 2)
            {
                this.Stop();
                return;
            }
            _caret.Visibility = _caret.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
        }
    }
}
