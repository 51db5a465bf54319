using System;
namespace InterchangeFormat.Common
{
    /// <summary>
    /// An image element; Url is a local file path or a remote address, SourceUri where the image came from.
    /// </summary>
    [Serializable]
    public class ImageElement : AbstractElement
    {
        public string Url { get; set; }

        public string SourceUri { get; set; }
    }
}
