namespace InterchangeFormat
{
    /// <summary>
    /// Holds the namespace InterchangeFormat, which Qualadex imports without using a type of it
    /// yet. The Sketch, Pinboard and Paper interchange types (InterchangeFormat.Sketch,
    /// .Pinboard, .Paper, .Common) come with the document issues.
    /// </summary>
    internal static class InterchangeFormatNamespace
    {
    }
}
