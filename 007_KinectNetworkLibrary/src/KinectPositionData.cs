namespace KinectNetworkLibrary
{
    /// <summary>
    /// Position of one tracked user in front of the wall: ID of the tracked user, AbsoluteX the
    /// horizontal position across the whiteboard (0..1), AbsoluteZ the depth position and
    /// DistanceZ the distance to the screen.
    /// </summary>
    public class KinectPositionData
    {
        public int ID { get; set; }
        public double AbsoluteX { get; set; }
        public double AbsoluteZ { get; set; }
        public double DistanceZ { get; set; }
    }
}
