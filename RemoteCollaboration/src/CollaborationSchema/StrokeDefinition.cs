namespace RemoteCollaboration.CollaborationSchema
{
    /// <summary>
    /// An ink stroke of a whiteboard: its points, colour ("#AARRGGBB"), width and placement (the
    /// six values M11, M12, M21, M22, OffsetX, OffsetY of its transformation).
    /// </summary>
    public class StrokeDefinition : ModelDefinition
    {
        public PointDefinition[] Points { get; set; }

        public string Color { get; set; }

        public double Width { get; set; }

        public double[] Transformation { get; set; }
    }
}
