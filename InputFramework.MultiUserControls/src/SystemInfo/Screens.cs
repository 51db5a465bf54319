using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.SystemInfo
{
    /// <summary>
    /// The displays of the system, read from Windows each time they are asked for, so a screen
    /// plugged in while the app runs is seen.
    /// </summary>
    public static class Screens
    {
        /// <summary>
        /// All displays, the primary one first.
        /// </summary>
        public static IReadOnlyList<Screen> AllScreens
        {
            get
            {
                double pixelsToUnits = GetPixelsToUnitsFactor();
                return System.Windows.Forms.Screen.AllScreens
                    .Select(s => new Screen(s, pixelsToUnits))
                    .OrderByDescending(s => s.IsPrimary)
                    .ToList()
                    .AsReadOnly();
            }
        }

        /// <summary>
        /// The bounding box of the working areas of all screens, in device-independent units.
        /// </summary>
        public static Rect TotalWorkingArea
        {
            get
            {
                Rect total = Rect.Empty;
                foreach (Screen screen in AllScreens)
                {
                    total = total.IsEmpty ? screen.WorkingArea : Rect.Union(total, screen.WorkingArea);
                }
                return total;
            }
        }

        /// <summary>
        /// The screen whose working area holds the point (device-independent units). For a point
        /// on no screen: the nearest screen when nearestIfOutside is set, otherwise null.
        /// </summary>
        public static Screen GetScreenAt(Point point, bool nearestIfOutside = false)
        {
            return FindScreen(point, nearestIfOutside, s => s.WorkingArea);
        }

        /// <summary>
        /// As GetScreenAt, for a point in device pixels (e.g. from Visual.PointToScreen).
        /// </summary>
        public static Screen GetScreenAtPx(Point point, bool nearestIfOutside = false)
        {
            return FindScreen(point, nearestIfOutside, s => s.WorkingAreaPx);
        }

        /// <summary>
        /// The screens the visual is shown on, each with the part of the visual's area on it (device
        /// pixels), ordered left to right and top to bottom. With onlyWorkingArea the parts are cut
        /// to the screens' working areas, otherwise to the whole screens. Empty while the visual is
        /// not shown.
        /// </summary>
        public static Tuple<Screen, Rect>[] GetUsedScreens(Visual visual, bool onlyWorkingArea)
        {
            if (visual == null || PresentationSource.FromVisual(visual) == null)
            {
                return new Tuple<Screen, Rect>[0];
            }

            Rect visualRect = GetScreenRectPx(visual);
            var result = new List<Tuple<Screen, Rect>>();
            foreach (Screen screen in AllScreens)
            {
                Rect part = onlyWorkingArea ? screen.WorkingAreaPx : screen.BoundsPx;
                part.Intersect(visualRect);
                if (!part.IsEmpty && part.Width > 0 && part.Height > 0)
                {
                    result.Add(Tuple.Create(screen, part));
                }
            }

            return result.OrderBy(t => t.Item2.Left).ThenBy(t => t.Item2.Top).ToArray();
        }

        private static Rect GetScreenRectPx(Visual visual)
        {
            Size size = visual is UIElement element ? element.RenderSize : new Size(0, 0);
            return new Rect(visual.PointToScreen(new Point(0, 0)), visual.PointToScreen(new Point(size.Width, size.Height)));
        }

        private static Screen FindScreen(Point point, bool nearestIfOutside, Func<Screen, Rect> area)
        {
            Screen nearest = null;
            double nearestDistance = double.MaxValue;
            foreach (Screen screen in AllScreens)
            {
                Rect r = area(screen);
                if (r.Contains(point))
                {
                    return screen;
                }

                double dx = Math.Max(Math.Max(r.Left - point.X, 0), point.X - r.Right);
                double dy = Math.Max(Math.Max(r.Top - point.Y, 0), point.Y - r.Bottom);
                double distance = dx * dx + dy * dy;
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = screen;
                }
            }

            return nearestIfOutside ? nearest : null;
        }

        /// <summary>
        /// Device pixels to device-independent units at the system DPI (96 DPI: factor 1).
        /// </summary>
        private static double GetPixelsToUnitsFactor()
        {
            using (var graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                return 96.0 / graphics.DpiX;
            }
        }
    }
}
