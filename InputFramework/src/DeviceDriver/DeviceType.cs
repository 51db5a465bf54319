namespace InputFramework.DeviceDriver
{
    /// <summary>
    /// The kind of hardware behind an input device.
    /// </summary>
    public enum DeviceType
    {
        Mouse,
        MultiTouch,
        Stylus
    }
}
