namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// A detail button that chooses what it shows (e.g. a recent workspace to open): it looks like a detail
    /// button and acts on the first click.
    /// </summary>
    public class DetailConfirmButton : DetailButton
    {
    }
}
