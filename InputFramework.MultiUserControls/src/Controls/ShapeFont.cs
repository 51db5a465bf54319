using System.Collections.Generic;

namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// The framework's shape font: the character that draws a named shape (e.g. "Diamond"). A name the font does
    /// not know is drawn as it is written.
    /// </summary>
    public static class ShapeFont
    {
        private static readonly Dictionary<string, string> Glyphs = new Dictionary<string, string>
        {
            { "Rectangle", "\u25AD" },
            { "RoundedRectangle", "\u25A2" },
            { "Ellipse", "\u2B2D" },
            { "Diamond", "\u25C7" },
            { "Triangle", "\u25B3" },
            { "Parallelogram", "\u25B1" },
            { "Document", "\u2399" },
            { "Database", "\u26C1" }
        };

        public static string ToUnicode(string shape)
        {
            return shape != null && Glyphs.TryGetValue(shape, out string glyph) ? glyph : shape;
        }
    }
}
