using System;
using System.Windows;
using Microsoft.Win32;

namespace InputFramework.MultiUserControls.SystemInfo
{
    /// <summary>
    /// Input timings and sizes as the user set them in Windows.
    /// </summary>
    public static class WindowsSystemParameters
    {
        /// <summary>
        /// Longest time between two clicks of a double click.
        /// </summary>
        public static TimeSpan DoubleClickTime
        {
            get { return TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime); }
        }

        /// <summary>
        /// Largest distance in pixels between two clicks of a double click.
        /// </summary>
        public static double DoubleClickThresholdinPx
        {
            get { return System.Windows.Forms.SystemInformation.DoubleClickSize.Width; }
        }

        /// <summary>
        /// Longest time between two taps of a pen double tap, from the pen settings of Windows
        /// (HKCU\Software\Microsoft\Wisp\Pen\SysEventParameters, DblTime); the mouse double-click
        /// time where the pen settings have none.
        /// </summary>
        public static TimeSpan StylusDoubleTapTimeThreshold
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Wisp\Pen\SysEventParameters"))
                {
                    if (key?.GetValue("DblTime") is int milliseconds && milliseconds > 0)
                    {
                        return TimeSpan.FromMilliseconds(milliseconds);
                    }
                }

                return DoubleClickTime;
            }
        }

        /// <summary>
        /// Height of the title bar of a resizable window with its resize border, in
        /// device-independent units.
        /// </summary>
        public static double ResizableWindowCaptionHeight
        {
            get { return SystemParameters.CaptionHeight + SystemParameters.ResizeFrameHorizontalBorderHeight; }
        }
    }
}
