namespace InterchangeFormat
{
    /// <summary>
    /// Holds the namespace InterchangeFormat, which Qualadex and Pinboard import without using a type of it.
    /// The formats themselves are in InterchangeFormat.Common (elements and strokes shared by the apps),
    /// InterchangeFormat.Sketch (the Sketch document and clipboard), InterchangeFormat.Pinboard and
    /// InterchangeFormat.Paper (board content and pen pages on the clipboard).
    /// </summary>
    internal static class InterchangeFormatNamespace
    {
    }
}
