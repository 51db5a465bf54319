using System.Collections.Generic;

namespace FlowInterop
{
    /// <summary>
    /// A group in a live session: its values and the ids of its members, in order.
    /// </summary>
    public class FlowItemStackDefinition : FlowContentItemDefinition
    {
        public List<string> Stack { get; set; } = new List<string>();
    }
}
