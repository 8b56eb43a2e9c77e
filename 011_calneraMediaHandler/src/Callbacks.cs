/*
 * Declares delegate signatures with explicitly marshaled string parameters, so managed methods can
 * be passed to unmanaged code as callbacks.
 */
using System.Runtime.InteropServices;

namespace calnera.MediaHandler
{
    // This class contains delegates to be used when using MediaFactory functions.
    public class Callbacks
    {
        /// <summary>
        /// The result is a native-sized integer, and the file name is marshaled as a UTF-16 string.
        /// </summary>
        public delegate nint
        OpenFile([MarshalAs(UnmanagedType.LPWStr)] string fileName, bool readOnly);

        public delegate void
        ReleaseFile([MarshalAs(UnmanagedType.LPWStr)] string fileName);

        public delegate void
        Progress(long totalSteps, long stepsDone);

        /// <summary>
        /// Both the logger name and the message are marshaled as UTF-8 strings.
        /// </summary>
        public delegate void
        Log(LogLevel level, [MarshalAs(UnmanagedType.LPUTF8Str)] string logger, [MarshalAs(UnmanagedType.LPUTF8Str)] string message);
    }
}
