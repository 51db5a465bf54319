namespace KinectNetworkLibrary
{
    /// <summary>
    /// The tracking server lost the track of the user with this ID for a moment (the user may
    /// come back with the same ID).
    /// </summary>
    public class KinectLostTrackingData
    {
        public int ID { get; set; }
    }
}
