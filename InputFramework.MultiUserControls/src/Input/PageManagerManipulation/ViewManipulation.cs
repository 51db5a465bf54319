/*
 * Every step builds a new matrix from the current ViewMatrixTransform, or the identity when there
 * is none, appends the step and replaces the transform. Pans and zooms therefore accumulate in
 * call order after all earlier ones. The mouse and touch behaviors call CanManipulate before
 * calling these.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace InputFramework.MultiUserControls.Input.PageManagerManipulation
{
    /// <summary>
    /// Pans and zooms a page manager's view by appending to its view matrix; the zoom keeps the
    /// view's overall scale within the manager's MinMultiTouchScaleFactor and
    /// MaxMultiTouchScaleFactor.
    /// </summary>
    internal static class ViewManipulation
    {
        public static bool CanManipulate(IPageManager pageManager)
        {
            return !pageManager.OverviewModeEnabled && !pageManager.IsPerformingAnimations && pageManager.ViewTransform != null;
        }

        public static void Pan(IPageManager pageManager, Vector translation)
        {
            Append(pageManager, new Matrix(1, 0, 0, 1, translation.X, translation.Y));
        }

        public static void Zoom(IPageManager pageManager, double factor, Point center)
        {
            // The overall scale is the square root of the whole view transform's determinant, e.g.
            // 2 for a uniform 2x zoom. The factor is then clamped so the new scale stays within
            // the limits: at scale 2 with a maximum of 3, a requested factor of 2 becomes 1.5.
            double currentScale = Math.Sqrt(Math.Abs(pageManager.ViewTransform.Value.Determinant));
            if (currentScale <= 0 || double.IsNaN(factor) || double.IsInfinity(factor) || factor <= 0)
            {
                return;
            }

            double targetScale = Math.Max(pageManager.MinMultiTouchScaleFactor, Math.Min(pageManager.MaxMultiTouchScaleFactor, currentScale * factor));
            factor = targetScale / currentScale;

            Matrix zoom = Matrix.Identity;
            zoom.ScaleAt(factor, factor, center.X, center.Y);
            Append(pageManager, zoom);
        }

        private static void Append(IPageManager pageManager, Matrix delta)
        {
            Matrix matrix = pageManager.ViewMatrixTransform?.Matrix ?? Matrix.Identity;
            matrix.Append(delta);
            pageManager.ViewMatrixTransform = new MatrixTransform(matrix);
        }
    }
}
