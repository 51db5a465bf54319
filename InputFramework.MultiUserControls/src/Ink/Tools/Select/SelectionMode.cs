namespace InputFramework.MultiUserControls.Ink.Tools.Select
{
    /// <summary>
    /// How the select tool picks strokes.
    /// </summary>
    public enum SelectionMode
    {
        /// <summary>Strokes mostly inside a freehand loop are selected.</summary>
        LassoSelection
    }
}
