using System;
using System.Collections.Generic;
using InterchangeFormat.Common;
using InterchangeFormat.Common.Utilities;

namespace InterchangeFormat.Sketch
{
    /// <summary>
    /// Content of a Sketch board: its ink strokes and its elements (images, text).
    /// </summary>
    [Serializable]
    public class SketchContentObject
    {
        public SerializableStrokeCollection Strokes { get; set; } = new SerializableStrokeCollection();

        public List<AbstractElement> Content { get; set; } = new List<AbstractElement>();
    }
}
