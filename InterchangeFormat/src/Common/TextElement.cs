namespace InterchangeFormat.Common
{
    /// <summary>
    /// A text element.
    /// </summary>
    public class TextElement : AbstractElement
    {
        public string Text { get; set; }

        public double FontSize { get; set; }
    }
}
