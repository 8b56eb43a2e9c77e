/*
 * Turns an exception chain into a message/stacktrace pair: the message joins the messages of the
 * exception and all its inner exceptions with spaces, and the stack trace is left empty.
 */
using System;

namespace calnera.scripting.ipc.protocolhelper
{
    public class error_info
    {
        public string message;

        public string stacktrace;

        public static error_info FromException(Exception ex)
        {
            return new error_info
            {
                message = Join(ex, x => x.Message, " "),
                stacktrace = ""
            };
        }

        private static string Join(Exception ex, Func<Exception, string> getString, string separator)
        {
            var str = string.Empty;
            while (ex != null)
            {
                // Each new message is prepended, so the innermost comes first: outer "A" with
                // inner "B" gives "A", then " A", then "B A".
                if (str.Length > 0)
                    str = separator + str;
                str = getString(ex) + str;
                ex = ex.InnerException;
            }

            return str;
        }
    }
}
