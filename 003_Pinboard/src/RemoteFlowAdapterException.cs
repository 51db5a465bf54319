/*
 * Exception type that carries only a message, with no inner exception.
 */
using System;

namespace Pinboard
{
    public class RemoteFlowAdapterException : Exception
    {
        public RemoteFlowAdapterException(string message) : base(message) { }
    }
}
