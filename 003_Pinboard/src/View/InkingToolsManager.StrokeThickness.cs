using System.Linq;
using InputFramework.MultiUserControls.Controls;

namespace Pinboard.View
{
    internal partial class InkingToolsManager
    {
        /// <summary>
        /// The thickness the canvas's own ink already has (its latest stroke), so ink added to a
        /// note keeps the width the note was written with. False for a canvas without strokes.
        /// </summary>
        private static bool TryGetStrokeThicknessFromInkCanvas(InkCanvas canvas, out double thickness)
        {
            var latest = canvas?.Strokes?.LastOrDefault(stroke => !stroke.IsCollecting);
            if (latest == null)
            {
                thickness = 0;
                return false;
            }

            thickness = latest.DrawingAttributes.Width;
            return true;
        }
    }
}
