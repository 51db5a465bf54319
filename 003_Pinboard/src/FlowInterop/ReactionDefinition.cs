namespace FlowInterop
{
    /// <summary>
    /// A reaction on a note in a live session.
    /// </summary>
    public class ReactionDefinition
    {
        public string Type { get; set; }

        public string Content { get; set; }
    }
}
