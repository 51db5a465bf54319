namespace KinectNetworkLibrary
{
    /// <summary>
    /// The tracking server no longer sees the user with this ID.
    /// </summary>
    public class KinectLostUserData
    {
        public int ID { get; set; }
    }
}
