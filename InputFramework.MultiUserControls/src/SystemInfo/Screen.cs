using System.Windows;

namespace InputFramework.MultiUserControls.SystemInfo
{
    /// <summary>
    /// One display of the system. Px values are device pixels as Windows reports them, the others
    /// device-independent units (1/96 inch) as WPF lays out windows.
    /// </summary>
    public class Screen
    {
        internal Screen(System.Windows.Forms.Screen screen, double pixelsToUnits)
        {
            this.BoundsPx = ToRect(screen.Bounds);
            this.WorkingAreaPx = ToRect(screen.WorkingArea);
            this.WorkingArea = Scale(this.WorkingAreaPx, pixelsToUnits);
            this.IsPrimary = screen.Primary;
        }

        /// <summary>
        /// The area of the screen that windows may use (the screen without the task bar), in
        /// device-independent units.
        /// </summary>
        public Rect WorkingArea { get; }

        /// <summary>
        /// The working area in device pixels.
        /// </summary>
        public Rect WorkingAreaPx { get; }

        internal Rect BoundsPx { get; }

        internal bool IsPrimary { get; }

        private static Rect ToRect(System.Drawing.Rectangle r)
        {
            return new Rect(r.X, r.Y, r.Width, r.Height);
        }

        private static Rect Scale(Rect r, double factor)
        {
            return new Rect(r.X * factor, r.Y * factor, r.Width * factor, r.Height * factor);
        }
    }
}
