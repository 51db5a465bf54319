using System.Windows.Media;

namespace Pinboard.Utilities.ColorScheme
{
    /// <summary>
    /// How a connection (or a mind map edge) is drawn: the colour id gives the stroke, the style id
    /// (its importance: thin, medium, strong) the thickness and arrow head size, the dash style id
    /// solid, dashed or dotted. An id out of range (e.g. -1, "not set") gives the first entry.
    /// </summary>
    public class ConnectionVisualNoteStyle
    {
        private static readonly double[] Thicknesses = { 2, 4, 8 };

        private static readonly double[] ArrowHeadSizes = { 12, 16, 24 };

        private static readonly DashStyle[] DashStyleList = { DashStyles.Solid, DashStyles.Dash, DashStyles.Dot };

        public ConnectionVisualNoteStyle(int colorId, int styleId, int dashStyleId)
        {
            Stroke = ColorStyle.CreateBrush(ColorStyle.GetColor(colorId));
            int style = styleId >= 0 && styleId < Thicknesses.Length ? styleId : 0;
            StrokeThickness = Thicknesses[style];
            ArrowHeadSize = ArrowHeadSizes[style];
            StrokeDashStyle = DashStyleList[dashStyleId >= 0 && dashStyleId < DashStyleList.Length ? dashStyleId : 0];
        }

        public SolidColorBrush Stroke { get; }

        public double StrokeThickness { get; }

        public double ArrowHeadSize { get; }

        public DashStyle StrokeDashStyle { get; }
    }
}
