using System;
using System.Collections.Generic;
using InterchangeFormat.Common;

namespace InterchangeFormat.Pinboard
{
    /// <summary>
    /// Content copied from a board: its elements (a parent before or after its children) and the
    /// connections between them.
    /// </summary>
    [Serializable]
    public class PinboardContentObject
    {
        public List<AbstractElement> Content { get; set; } = new List<AbstractElement>();

        public List<Connection> Connections { get; set; } = new List<Connection>();
    }
}
