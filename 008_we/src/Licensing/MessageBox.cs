namespace Licensing
{
    /// <summary>
    /// Values are the Win32/WinForms icon values, like those of <see cref="MessageBoxButton"/>.
    /// </summary>
    public enum MessageBoxImage
    {
        Stop = 16,
        Error = 16,
        Information = 64,
    }

    /// <summary>
    /// Message box of the Licensing code, shown through Windows Forms so that it needs no WPF.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = false, Feature = "preset(normal)")]
    internal static class MessageBox
    {
        public static void Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            System.Windows.Forms.MessageBox.Show(messageBoxText, caption, (System.Windows.Forms.MessageBoxButtons)button, (System.Windows.Forms.MessageBoxIcon)icon);
        }
    }
}
