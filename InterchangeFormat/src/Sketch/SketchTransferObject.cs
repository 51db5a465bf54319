using System;

namespace InterchangeFormat.Sketch
{
    /// <summary>
    /// Sketch (Qualadex) content on the clipboard or in a drag and drop, under the data format SketchMIME.
    /// </summary>
    [Serializable]
    public class SketchTransferObject
    {
        public const string SketchMIME = "x-app/sketch";

        public SketchContentObject Object { get; set; } = new SketchContentObject();
    }
}
