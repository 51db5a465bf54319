using System.Windows.Media;
using Stroke = InputFramework.MultiUserControls.Ink.Stroke;

namespace Paper.ViewModel.Context
{
    /// <summary>
    /// What the live stroke feed knows about one pen between its pen down and pen up: the ink
    /// colour it reported and the stroke it is drawing on which page.
    /// </summary>
    public class PenStrokeContext
    {
        public PenStrokeContext(string penSerial)
        {
            PenSerial = penSerial;
        }

        public string PenSerial { get; }

        public Color InkColor { get; set; } = Colors.Black;

        /// <summary>
        /// The page the current stroke is on, or null between strokes.
        /// </summary>
        public PageViewModel Page { get; set; }

        /// <summary>
        /// The stroke being drawn, or null between strokes.
        /// </summary>
        public Stroke Stroke { get; set; }
    }
}
