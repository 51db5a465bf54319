namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// The framework's check box; it keeps the look and behaviour of the WPF check box.
    /// </summary>
    public class CheckBox : System.Windows.Controls.CheckBox
    {
    }
}
