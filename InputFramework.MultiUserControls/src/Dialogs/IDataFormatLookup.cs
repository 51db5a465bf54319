namespace InputFramework.MultiUserControls.Dialogs
{
    /// <summary>
    /// The data format (the paste handler's format) under which files of a file dialog filter are imported.
    /// </summary>
    public interface IDataFormatLookup
    {
        string GetDataFormat(FileDialogFilter filter);
    }
}
