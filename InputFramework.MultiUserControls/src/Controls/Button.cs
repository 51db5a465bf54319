namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// The framework's button; it keeps the look and the Click/Command behaviour of the WPF button.
    /// </summary>
    public class Button : System.Windows.Controls.Button
    {
    }
}
