/*
 * Exception for a post step that the factory cannot map to an executor. PostProcessor rethrows it,
 * whereas other executor failures are logged and skipped. It has the standard constructors,
 * including the serialization one.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    [Serializable]
    internal class InvalidPostStepException : Exception
    {
        public InvalidPostStepException()
        {
        }

        public InvalidPostStepException(string message) : base(message)
        {
        }

        public InvalidPostStepException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected InvalidPostStepException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
