/*
 * An Exception subclass adding no members; its three constructors pass nothing, a message, or a
 * message and inner exception to the base.
 */
using System;

namespace com.quararex.communications.client
{
    public class ConnectionException : Exception
    {
        public ConnectionException() { }

        public ConnectionException(string message) : base(message) { }

        public ConnectionException(string message, Exception innerException) : base(message, innerException) { }
    }
}
