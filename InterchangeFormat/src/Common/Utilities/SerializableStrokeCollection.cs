using System.Collections.Generic;

namespace InterchangeFormat.Common.Utilities
{
    /// <summary>
    /// Ink strokes in a form that can be stored: plain points and attributes, no WPF ink types.
    /// </summary>
    public class SerializableStrokeCollection
    {
        public List<SerializableStroke> Strokes { get; set; } = new List<SerializableStroke>();
    }
}
