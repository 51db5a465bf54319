namespace InputFramework.MultiUserControls.Dialogs
{
    /// <summary>
    /// Whether a FileDialog asks for a file to open or for a name to save under.
    /// </summary>
    public enum FileDialogMode
    {
        Open,
        Save
    }
}
