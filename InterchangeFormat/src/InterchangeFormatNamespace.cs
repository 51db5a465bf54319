namespace InterchangeFormat
{
    /// <summary>
    /// Holds the namespace InterchangeFormat, which Qualadex and Pinboard import without using a type of it.
    /// The formats themselves are in InterchangeFormat.Common (elements and strokes shared by the apps) and
    /// InterchangeFormat.Sketch (the Sketch document).
    /// </summary>
    internal static class InterchangeFormatNamespace
    {
    }
}
