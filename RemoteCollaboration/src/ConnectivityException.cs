using System;

namespace RemoteCollaboration
{
    /// <summary>
    /// The connectivity checks failed: Message names the services not reached; OffLine tells that this
    /// machine has no network at all.
    /// </summary>
    public class ConnectivityException : Exception
    {
        public ConnectivityException(string message, bool offLine)
            : base(message)
        {
            this.OffLine = offLine;
        }

        public bool OffLine { get; }
    }
}
