using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace InputFramework.MultiUserControls.Input.Snapping
{
    /// <summary>
    /// Moves a selection so that its nearest edge or center lies on the nearest guide within
    /// Threshold, separately across (vertical guides) and down (horizontal guides).
    /// </summary>
    public class SnapToGuidesStrategy : ISnappingStrategy
    {
        private readonly List<IGuide> _guides = new List<IGuide>();

        /// <summary>
        /// Guides along the edges and centers of the given rectangles.
        /// </summary>
        public SnapToGuidesStrategy(IEnumerable<Rect> rects)
        {
            this.Threshold = 5;
            this.SnapToHorizontalGuide = true;
            this.SnapToVerticalGuide = true;
            this.CurrentlySnappedGuides = new ObservableCollection<IGuide>();
            foreach (Rect rect in rects)
            {
                AddFromRect(rect, true);
            }
        }

        /// <summary>
        /// The largest distance a selection jumps to reach a guide.
        /// </summary>
        public double Threshold { get; set; }

        /// <summary>
        /// Edges snap to horizontal edge guides.
        /// </summary>
        public bool SnapToHorizontalGuide { get; set; }

        /// <summary>
        /// Edges snap to vertical edge guides.
        /// </summary>
        public bool SnapToVerticalGuide { get; set; }

        /// <summary>
        /// Edges and center snap to horizontal center guides.
        /// </summary>
        public bool SnapToHorizontalCenterGuide { get; set; }

        /// <summary>
        /// Edges and center snap to vertical center guides.
        /// </summary>
        public bool SnapToVerticalCenterGuide { get; set; }

        /// <summary>
        /// When set, a selection near a guide is kept Threshold away from it instead of being
        /// put on it.
        /// </summary>
        public bool IsRepellentGridEnabled { get; set; }

        /// <summary>
        /// The guides the last Snap used.
        /// </summary>
        public ObservableCollection<IGuide> CurrentlySnappedGuides { get; }

        /// <summary>
        /// Adds guides along the four edges of rect and, with centerGuides, through its middle.
        /// </summary>
        public void AddFromRect(Rect rect, bool centerGuides)
        {
            if (rect.IsEmpty)
            {
                return;
            }
            _guides.Add(new Guide(false, rect.Left, false));
            _guides.Add(new Guide(false, rect.Right, false));
            _guides.Add(new Guide(true, rect.Top, false));
            _guides.Add(new Guide(true, rect.Bottom, false));
            if (centerGuides)
            {
                _guides.Add(new Guide(false, rect.Left + rect.Width / 2, true));
                _guides.Add(new Guide(true, rect.Top + rect.Height / 2, true));
            }
        }

        public Rect Snap(Rect bounds)
        {
            var snapped = new List<IGuide>();
            if (!bounds.IsEmpty)
            {
                double dx = Offset(false, new[] { bounds.Left, bounds.Left + bounds.Width / 2, bounds.Right }, snapped);
                double dy = Offset(true, new[] { bounds.Top, bounds.Top + bounds.Height / 2, bounds.Bottom }, snapped);
                bounds.Offset(dx, dy);
            }

            if (!snapped.SequenceEqual(CurrentlySnappedGuides))
            {
                CurrentlySnappedGuides.Clear();
                foreach (IGuide guide in snapped)
                {
                    CurrentlySnappedGuides.Add(guide);
                }
            }
            return bounds;
        }

        /// <summary>
        /// The move along one axis that brings the nearest of anchors (start, middle, end) onto the
        /// nearest usable guide, or 0 when none is within Threshold; the guides at that position
        /// are added to snapped.
        /// </summary>
        private double Offset(bool horizontal, double[] anchors, List<IGuide> snapped)
        {
            IGuide best = null;
            double bestOffset = 0, bestDistance = double.MaxValue;
            foreach (IGuide guide in _guides.Where(g => g.IsHorizontal == horizontal && IsUsable(g)))
            {
                foreach (double anchor in anchors)
                {
                    double distance = Math.Abs(guide.Position - anchor);
                    if (distance <= Threshold && distance < bestDistance)
                    {
                        best = guide;
                        bestDistance = distance;
                        bestOffset = guide.Position - anchor;
                        if (IsRepellentGridEnabled)
                        {
                            // Kept on the side the anchor is on, Threshold away from the guide.
                            bestOffset += anchor < guide.Position ? -Threshold : Threshold;
                        }
                    }
                }
            }
            if (best != null)
            {
                snapped.AddRange(_guides.Where(g => g.IsHorizontal == horizontal && IsUsable(g) && g.Position == best.Position));
            }
            return bestOffset;
        }

        private bool IsUsable(IGuide guide)
        {
            if (guide.IsHorizontal)
            {
                return guide.IsCenterGuide ? SnapToHorizontalCenterGuide : SnapToHorizontalGuide;
            }
            return guide.IsCenterGuide ? SnapToVerticalCenterGuide : SnapToVerticalGuide;
        }
    }
}
