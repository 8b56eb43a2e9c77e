/*
 * Defines a serializable exception type with the usual constructors, carrying no state beyond the
 * message and inner exception of its base.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlelio.PA.TWX.Shared.Modules
{
    [Serializable]
    public class InvalidExecutionException : Exception
    {
        public InvalidExecutionException()
        { }

        public InvalidExecutionException(string message) : base(message)
        { }

        public InvalidExecutionException(string message, Exception innerException) : base(message, innerException)
        { }

        /// <summary>
        /// Used when the exception is deserialized, to restore the base state from the
        /// serialization info.
        /// </summary>
        protected InvalidExecutionException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
