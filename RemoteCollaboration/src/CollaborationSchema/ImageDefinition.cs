namespace RemoteCollaboration.CollaborationSchema
{
    /// <summary>
    /// An image item; Url is where the image is, after an upload its address on the server.
    /// </summary>
    public class ImageDefinition : ModelDefinition
    {
        public string Url { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// The placement: the six values M11, M12, M21, M22, OffsetX, OffsetY of the transformation.
        /// </summary>
        public double[] Transformation { get; set; }
    }
}
