/*
 * Thrown by NativeMethods.Check when a native call returns StreamChanged.
 */
using System;

namespace calnera.MediaHandler
{
    public class StreamChangedException:Exception
    {
        public StreamChangedException() { }

        public StreamChangedException(string message) : base(message) { }
    }
}
