using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace InterchangeFormat.Common.Utilities
{
    /// <summary>
    /// One ink stroke: its points in the stroke's own space, placed by Transformation, with its colour
    /// ("#AARRGGBB") and width.
    /// </summary>
    [Serializable]
    public class SerializableStroke
    {
        public string Id { get; set; }

        public List<SerializableStrokePoint> Points { get; set; } = new List<SerializableStrokePoint>();

        /// <summary>
        /// Identity unless set (Mono's default(Matrix) is not identity).
        /// </summary>
        public Matrix Transformation { get; set; } = Matrix.Identity;

        public string Color { get; set; }

        public double Width { get; set; }
    }
}
