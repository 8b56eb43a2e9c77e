using System;
using System.Runtime.Serialization;

namespace Zenlelio.PA.TWX.Shared
{
    /// <summary>
    /// Marks a failure that is to be handled as the agent running in safe mode.
    /// </summary>
    [Serializable]
    public class SafeModeException : Exception
    {
        private Exception e;

        public SafeModeException()
        {
        }

        public SafeModeException(Exception e) : base(e?.Message, e)
        {
            // The exception is passed on as InnerException and is also kept in a private field.
            this.e = e;
        }

        public SafeModeException(string message) : base(message)
        {
        }

        public SafeModeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected SafeModeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
