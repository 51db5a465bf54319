using System;
using System.Windows.Media;
using InterchangeFormat.Common.Utilities;

namespace InterchangeFormat.Paper
{
    /// <summary>
    /// A pen page exchanged by Paper: its strokes and, when ColorHasValue, the pen colour.
    /// </summary>
    [Serializable]
    public class PaperTransferPage
    {
        public SerializableStrokeCollection Strokes { get; set; } = new SerializableStrokeCollection();

        /// <summary>
        /// Kept as "#AARRGGBB": WPF's Color is not serializable, and the clipboard between apps serializes the page.
        /// </summary>
        public Color Color
        {
            get { return (Color)ColorConverter.ConvertFromString(_color ?? "#00000000"); }
            set { _color = value.ToString(); }
        }

        private string _color;

        public bool ColorHasValue { get; set; }
    }
}
