using System;

namespace InterchangeFormat.Common
{
    /// <summary>
    /// A connection between two elements of the same exchange, by their Guids.
    /// </summary>
    [Serializable]
    public class Connection
    {
        public Connection()
        {
        }

        public Connection(Guid from, Guid to)
        {
            From = from;
            To = to;
        }

        public Guid From { get; set; }

        public Guid To { get; set; }
    }
}
