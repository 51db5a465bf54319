using System;
namespace InterchangeFormat.Common
{
    /// <summary>
    /// A text element; FontFamily is the family name, Mimetype the kind of text ("text/plain").
    /// </summary>
    [Serializable]
    public class TextElement : AbstractElement
    {
        public string Text { get; set; }

        public double FontSize { get; set; }

        public string FontFamily { get; set; }

        public string Mimetype { get; set; }
    }
}
