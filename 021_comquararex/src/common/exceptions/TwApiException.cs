/*
 * Defines an exception that carries an integer error code and builds its message from an optional
 * caller text plus the text TwApiWrapper gives for that code; it can also log itself when
 * constructed.
 */
using com.quararex.communications.client;
using log4net;
using System;

namespace com.quararex.common.exceptions
{
    public class TwApiException : Exception
    {
        public int Code { get; private set; }

        internal TwApiException(int code) : this(code, null) { }

        internal TwApiException(int code, string exMsg) : this(code, exMsg, null, null) { }

        /// <summary>
        /// Only this constructor logs: with a logger, it writes the message, then the formatted log
        /// text, or an empty string when the format is null.
        /// </summary>
        internal TwApiException(int code, string exMsg, ILog source, string logMsgFormatString, params object[] args) : base(CreateMessage(code, exMsg))
        {
            this.Code = code;

            if (source != null)
            {
                string logMsg = "";
                if (logMsgFormatString != null)
                {
                    logMsg = string.Format(logMsgFormatString, args);
                }

                source.ErrorFormat("{0} {1}", this.Message, logMsg);
            }
        }

        private static string CreateMessage(int code, string exMsg)
        {
            string exMsgDetail = "";
            if (exMsg != null)
            {
                exMsgDetail = string.Format("{0} ", exMsg);
            }

            // With exMsg "Bad input" and code 5, this gives "Bad input " + lookup text + " (Code
            // 5)".
            return string.Format("{0}{1} (Code {2})", exMsgDetail, TwApiWrapper.MessageForErrorCode(code), code);
        }
    }
}
