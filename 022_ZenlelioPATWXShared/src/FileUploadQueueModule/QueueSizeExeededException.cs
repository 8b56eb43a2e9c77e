/*
 * Thrown by FileUploadQueue.QueueFile when no capacity is left; because it is internal, code
 * outside this assembly can catch it only as Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Zenlelio.PA.TWX.Shared.FileUploadQueueModule
{
    [Serializable]
    internal class QueueSizeExeededException : Exception
    {
        public QueueSizeExeededException()
        {
        }

        public QueueSizeExeededException(string message) : base(message)
        {
        }

        public QueueSizeExeededException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected QueueSizeExeededException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
