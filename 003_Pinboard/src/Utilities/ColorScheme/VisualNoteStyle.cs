using System.Windows.Media;
using Pinboard.DataModel;

namespace Pinboard.Utilities.ColorScheme
{
    /// <summary>
    /// The brushes a note is drawn with, from its colour id: a light fill, border, pin and shape in
    /// the full colour. A note in a group takes the group's colour.
    /// </summary>
    public class VisualNoteStyle
    {
        /// <summary>
        /// How much white the fill of a note mixes into its colour.
        /// </summary>
        private const double FillLightening = 0.7;

        public VisualNoteStyle(ContentItem item) : this(item.ColorID)
        {
        }

        public VisualNoteStyle(ContentItem item, ItemStack itemStack) : this(itemStack.ColorID)
        {
        }

        private VisualNoteStyle(int colorId)
        {
            Color color = ColorStyle.GetColor(colorId);
            ViewerFill = ColorStyle.CreateBrush(ColorStyle.Lighten(color, FillLightening));
            ViewerBorder = ColorStyle.CreateBrush(color);
            PinFill = ViewerBorder;
            ShapeFill = ViewerBorder;
        }

        public Brush ViewerFill { get; }

        public Brush ViewerBorder { get; }

        public Brush PinFill { get; }

        public Brush ShapeFill { get; }
    }
}
