namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// An icon that only shows a state of its item (e.g. that a note is updated live).
    /// </summary>
    public class IconState : IconBase
    {
    }
}
