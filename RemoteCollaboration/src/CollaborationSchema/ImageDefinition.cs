namespace RemoteCollaboration.CollaborationSchema
{
    /// <summary>
    /// An image item; Url is where the image is, after an upload its address on the server.
    /// </summary>
    public class ImageDefinition : ModelDefinition
    {
        public string Url { get; set; }
    }
}
