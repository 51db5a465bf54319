namespace RemoteCollaboration.CollaborationSchema
{
    /// <summary>
    /// The definition of one document item as the collaboration server keeps it.
    /// </summary>
    public class ModelDefinition
    {
        public string Id { get; set; }
    }
}
