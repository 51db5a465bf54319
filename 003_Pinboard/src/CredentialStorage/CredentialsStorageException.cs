using System;

namespace CredentialStorage
{
    /// <summary>
    /// A stored password could not be found or read.
    /// </summary>
    public class CredentialsStorageException : Exception
    {
        public CredentialsStorageException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
