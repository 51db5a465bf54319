using System.Windows.Media;

namespace Pinboard.Utilities.ColorScheme
{
    /// <summary>
    /// The brushes of a group's hull from the group's colour id: a see-through fill and the outline
    /// in the full colour.
    /// </summary>
    public class VisualGroupStyle
    {
        private const byte FillAlpha = 0x40;

        public VisualGroupStyle(int colorId)
        {
            ColorId = colorId;
            Color color = ColorStyle.GetColor(colorId);
            Outline = ColorStyle.CreateBrush(color);
            Fill = ColorStyle.CreateBrush(Color.FromArgb(FillAlpha, color.R, color.G, color.B));
        }

        public int ColorId { get; }

        public Brush Fill { get; }

        public Brush Outline { get; }
    }
}
