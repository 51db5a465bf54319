namespace InputFramework.WPFDevices
{
    /// <summary>
    /// How an app takes its input: Mouse means touch does not draw (finger drawing off).
    /// </summary>
    public enum AppInteractionMode
    {
        Mouse,
        Touch
    }
}
