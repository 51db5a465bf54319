using System;

namespace RemoteCollaboration
{
    /// <summary>
    /// The collaboration server could not be reached or the connection was lost.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The password given for a shared document is wrong.
    /// </summary>
    public class InvalidPasswordException : Exception
    {
        public InvalidPasswordException()
            : base("The document password is not correct.")
        {
        }
    }

    /// <summary>
    /// A new shared document needs a password (the configuration requires one) and none was given.
    /// </summary>
    public class PasswordRequiredException : Exception
    {
        public PasswordRequiredException()
            : base("The document requires a password.")
        {
        }
    }

    /// <summary>
    /// The server does not accept this version of the app.
    /// </summary>
    public class InvalidVersionException : Exception
    {
        public InvalidVersionException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The signed-in user may not open the shared document (the name keeps the service's spelling).
    /// </summary>
    public class UnauthorizedDoucmentAccessException : Exception
    {
        public UnauthorizedDoucmentAccessException(string message)
            : base(message)
        {
        }
    }
}
