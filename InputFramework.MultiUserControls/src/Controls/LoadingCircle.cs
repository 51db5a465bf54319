namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// Busy indicator shown over a list while its content is worked out (e.g. a text search); it is the
    /// framework's progress ring.
    /// </summary>
    public class LoadingCircle : ProgressRing
    {
    }
}
