using System;

namespace Microsoft.Extensions.Logging
{
    /// <summary>
    /// Hands out the program's loggers by type or by name, all made by one logger factory.
    /// </summary>
    public static class LogManager
    {
        // One output from the start: warnings and errors on the console (Information stays off, as
        // the pipeline runner measures its operations only when it is on).
        private static ILoggerFactory s_loggerFactory = LoggerFactory.Create(builder => builder.AddConsole().SetMinimumLevel(LogLevel.Warning));

        public static ILogger GetLogger(Type type)
        {
            return s_loggerFactory.CreateLogger(type.FullName);
        }

        public static ILogger GetLogger<T>() => GetLogger(typeof(T));

        public static ILogger GetLogger(string name)
        {
            return s_loggerFactory.CreateLogger(name);
        }

        public static ILoggerFactory GetLoggerFactory()
        {
            return s_loggerFactory;
        }
    }
}
