using System;

namespace Microsoft.Extensions.Logging
{
    /// <summary>
    /// The log calls of the code (Debug, Info, Warn, Error and their Format forms) on an <see cref="ILogger"/>.
    /// </summary>
    public static class Log4NetCompatibility
    {
        public static void Debug(this ILogger logger, object message, Exception exception = null)
        {
            logger.Log(LogLevel.Debug, 0, message, exception, Format);
        }

        public static void Info(this ILogger logger, object message, Exception exception = null)
        {
            logger.Log(LogLevel.Information, 0, message, exception, Format);
        }

        public static void Warn(this ILogger logger, object message, Exception exception = null)
        {
            logger.Log(LogLevel.Warning, 0, message, exception, Format);
        }

        public static void Error(this ILogger logger, object message, Exception exception = null)
        {
            logger.Log(LogLevel.Error, 0, message, exception, Format);
        }

        public static void DebugFormat(this ILogger logger, string format, params object[] args)
        {
            logger.Debug(string.Format(format, args));
        }

        public static void InfoFormat(this ILogger logger, string format, params object[] args)
        {
            logger.Info(string.Format(format, args));
        }

        public static void WarnFormat(this ILogger logger, string format, params object[] args)
        {
            logger.Warn(string.Format(format, args));
        }

        public static void ErrorFormat(this ILogger logger, string format, params object[] args)
        {
            logger.Error(string.Format(format, args));
        }

        private static string Format(object message, Exception exception)
        {
            return Convert.ToString(message);
        }
    }
}
