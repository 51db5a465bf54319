namespace RemoteCollaboration.CollaborationSchema
{
    /// <summary>
    /// The page a presenter shows (follow-me): its column and row in the page grid, kept by the server
    /// under the one id CurrentPageId.
    /// </summary>
    public class PageDefinition : ModelDefinition
    {
        public const string CurrentPageId = "CurrentPage";

        public int Column { get; set; }

        public int Row { get; set; }

        public string Name { get; set; }
    }
}
