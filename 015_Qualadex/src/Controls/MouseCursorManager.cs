using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Qualadex.Controls
{
    /// <summary>
    /// Hides the mouse cursor over the window after a while without mouse or stylus movement (on a wall the cursor
    /// is only in the way of pen and touch) and shows it again on the next move.
    /// </summary>
    public class MouseCursorManager : IDisposable
    {
        private static readonly TimeSpan HideAfter = TimeSpan.FromSeconds(5);

        private readonly FrameworkElement _element;
        private readonly DispatcherTimer _hideTimer;

        public MouseCursorManager(FrameworkElement element)
        {
            _element = element;
            _hideTimer = new DispatcherTimer { Interval = HideAfter };
            _hideTimer.Tick += (s, e) =>
            {
                _hideTimer.Stop();
                _element.Cursor = Cursors.None;
            };
            _hideTimer.Start();
        }

        public void OnMouseMove()
        {
            if (_element.Cursor == Cursors.None)
            {
                _element.Cursor = null;
            }
            _hideTimer.Stop();
            _hideTimer.Start();
        }

        public void Dispose()
        {
            _hideTimer.Stop();
            _element.Cursor = null;
        }
    }
}
