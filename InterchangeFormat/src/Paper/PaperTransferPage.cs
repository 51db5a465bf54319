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

        public Color Color { get; set; }

        public bool ColorHasValue { get; set; }
    }
}
