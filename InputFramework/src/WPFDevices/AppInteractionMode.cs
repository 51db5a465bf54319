namespace InputFramework.WPFDevices
{
    /// <summary>
    /// How an app takes touch: Mouse means touch draws like a pen (finger drawing on), Touch means touch
    /// does not draw (finger drawing off), as the quick-access toggle of Pinboard says.
    /// </summary>
    public enum AppInteractionMode
    {
        Mouse,
        Touch
    }
}
