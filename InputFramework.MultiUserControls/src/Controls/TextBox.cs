namespace InputFramework.MultiUserControls.Controls
{
    /// <summary>
    /// The framework's text box; it keeps the editing behaviour of the WPF text box.
    /// </summary>
    public class TextBox : System.Windows.Controls.TextBox
    {
    }
}
