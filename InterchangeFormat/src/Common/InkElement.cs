using System;
using InterchangeFormat.Common.Utilities;

namespace InterchangeFormat.Common
{
    /// <summary>
    /// An ink note: its strokes (scaled to the reference page width), and the image behind them (Url, or null)
    /// with the address it came from (SourceUri).
    /// </summary>
    [Serializable]
    public class InkElement : AbstractElement
    {
        public SerializableStrokeCollection Strokes { get; set; } = new SerializableStrokeCollection();

        public string Url { get; set; }

        public string SourceUri { get; set; }
    }
}
