using System;
using System.Windows;
using InputFramework.MultiUserControls.SystemInfo;

namespace InputFramework.MultiUserControls
{
    /// <summary>
    /// Main window of the framework's apps: it can go full screen (over all screens when there are
    /// several) and tells whether it is a wall window, i.e. spread over more than one screen.
    /// </summary>
    public class FrameworkWindow : Window
    {
        private bool _fullscreen;
        private bool _isWallWindow;
        private WindowStyle _restoreStyle;
        private WindowState _restoreState;
        private ResizeMode _restoreResizeMode;
        private Rect _restoreBounds;

        public FrameworkWindow()
        {
            this.LocationChanged += (s, e) => this.UpdateIsWallWindow();
            this.SizeChanged += (s, e) => this.UpdateIsWallWindow();
            this.StateChanged += (s, e) => this.UpdateIsWallWindow();
        }

        /// <summary>
        /// Raised when IsWallWindow changes.
        /// </summary>
        public event EventHandler IsWallWindowChanged;

        /// <summary>
        /// True while the window is shown on more than one screen.
        /// </summary>
        public bool IsWallWindow
        {
            get { return _isWallWindow; }
            private set
            {
                if (_isWallWindow != value)
                {
                    _isWallWindow = value;
                    IsWallWindowChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Full screen: no frame and no title bar; the window covers its screen, or all screens
        /// when there are several. Setting it back restores the window as it was.
        /// </summary>
        public bool Fullscreen
        {
            get { return _fullscreen; }
            set
            {
                if (_fullscreen == value)
                {
                    return;
                }

                _fullscreen = value;
                if (value)
                {
                    _restoreStyle = this.WindowStyle;
                    _restoreState = this.WindowState;
                    _restoreResizeMode = this.ResizeMode;
                    _restoreBounds = new Rect(this.Left, this.Top, this.Width, this.Height);

                    // A maximized window keeps its frame size; it is restored first so the
                    // borderless window is sized anew.
                    this.WindowState = WindowState.Normal;
                    this.WindowStyle = WindowStyle.None;
                    this.ResizeMode = ResizeMode.NoResize;

                    if (Screens.AllScreens.Count > 1)
                    {
                        this.Left = SystemParameters.VirtualScreenLeft;
                        this.Top = SystemParameters.VirtualScreenTop;
                        this.Width = SystemParameters.VirtualScreenWidth;
                        this.Height = SystemParameters.VirtualScreenHeight;
                    }
                    else
                    {
                        this.WindowState = WindowState.Maximized;
                    }
                }
                else
                {
                    this.WindowState = WindowState.Normal;
                    this.WindowStyle = _restoreStyle;
                    this.ResizeMode = _restoreResizeMode;
                    this.Left = _restoreBounds.Left;
                    this.Top = _restoreBounds.Top;
                    this.Width = _restoreBounds.Width;
                    this.Height = _restoreBounds.Height;
                    this.WindowState = _restoreState;
                }

                this.UpdateIsWallWindow();
            }
        }

        private void UpdateIsWallWindow()
        {
            this.IsWallWindow = Screens.GetUsedScreens(this, false).Length > 1;
        }
    }
}
