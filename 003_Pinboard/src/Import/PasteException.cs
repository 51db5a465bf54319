/*
 * An exception for paste failures that carries a message and an inner cause, with a serialization
 * constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Pinboard.Import {
    [Serializable]
    class PasteException : Exception {
        #region Serializable
        public PasteException(string message, Exception innerException) : base(message, innerException) { }
        protected PasteException(SerializationInfo info, StreamingContext context) : base(info, context) {}
        #endregion
    }
}
