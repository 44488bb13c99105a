/*
 * Exception used to report a failed operation with a user-readable message, optionally wrapping
 * the underlying cause.
 */
using System;
using System.Runtime.Serialization;

namespace Zennelia
{
    [Serializable]
    public class OperationFailedException : Exception
    {
        public OperationFailedException()
        {
        }

        public OperationFailedException(string message)
            : base(message)
        {
        }

        public OperationFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, which lets the Serializable exception be restored from
        /// serialized data.
        /// </summary>
        protected OperationFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
