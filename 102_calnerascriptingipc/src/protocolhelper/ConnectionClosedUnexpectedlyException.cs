/*
 * Exception type with no data of its own; each of its three constructors only passes an optional
 * message and inner exception on to the base Exception.
 */
using System;

namespace calnera.scripting.ipc.protocolhelper
{
    internal class ConnectionClosedUnexpectedlyException : Exception
    {
        public ConnectionClosedUnexpectedlyException()
        {
        }

        public ConnectionClosedUnexpectedlyException(string message) : base(message)
        {
        }

        public ConnectionClosedUnexpectedlyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
