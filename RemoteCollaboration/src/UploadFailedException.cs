using System;
using System.IO;

namespace RemoteCollaboration
{
    /// <summary>
    /// An image could not be uploaded. InnerException is the IOException of the failed transfer
    /// (the local file could not be read, or the server could not be reached or refused it).
    /// </summary>
    public class UploadFailedException : Exception
    {
        public UploadFailedException(string message, IOException innerException)
            : base(message, innerException)
        {
        }
    }
}
