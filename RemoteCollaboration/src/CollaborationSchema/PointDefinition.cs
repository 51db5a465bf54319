namespace RemoteCollaboration.CollaborationSchema
{
    /// <summary>
    /// One point of a stroke: position and pen pressure (0..1).
    /// </summary>
    public class PointDefinition
    {
        public PointDefinition(double x, double y, float pressure)
        {
            X = x;
            Y = y;
            F = pressure;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public float F { get; set; }
    }
}
