namespace RemoteCollaboration.CollaborationSchema
{
    /// <summary>
    /// A text element of a whiteboard: its text and font size, its size and placement (the six
    /// values M11, M12, M21, M22, OffsetX, OffsetY of its transformation).
    /// </summary>
    public class TextDefinition : ModelDefinition
    {
        public string Text { get; set; }

        public double FontSize { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double[] Transformation { get; set; }
    }
}
