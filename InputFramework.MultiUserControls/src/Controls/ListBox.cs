namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// The framework's list box; it keeps the selection behaviour of the WPF list box.
    /// </summary>
    public class ListBox : System.Windows.Controls.ListBox
    {
    }
}
