namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// The framework's expander (header and content that opens below it); it keeps the behaviour of the WPF expander.
    /// </summary>
    public class Expander : System.Windows.Controls.Expander
    {
    }
}
