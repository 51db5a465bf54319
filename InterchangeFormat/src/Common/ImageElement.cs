namespace InterchangeFormat.Common
{
    /// <summary>
    /// An image element; Url is a local file path or a remote address.
    /// </summary>
    public class ImageElement : AbstractElement
    {
        public string Url { get; set; }
    }
}
