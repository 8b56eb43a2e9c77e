/*
 * Bridges log4net into NLog by rewriting each event this appender receives as an NLog event on one
 * shared logger. The level is translated through a fixed table, and the message is passed on
 * already rendered.
 */
using System.Collections.Generic;

using log4net.Appender;
using log4net.Core;

using NLog;
using ILogger = NLog.ILogger;

namespace Zenlelio.PA.App.Service.Dependencies.Logging
{
    public class NLogForwardingAppender : AppenderSkeleton
    {
        private static readonly ILogger Log = LogManager.GetLogger("TwxInternal");

        /// <summary>
        /// Several log4net levels collapse onto one NLog level: Alert, Critical, Emergency and
        /// Fatal become Fatal, Notice becomes Info, Severe becomes Error, and All and Verbose
        /// become Trace. Levels not listed here, such as Trace or Fine, take the fallback path in
        /// Append.
        /// </summary>
        private static readonly Dictionary<Level, LogLevel> LevelMappings = new Dictionary<Level, LogLevel>
        {
            { Level.Alert, LogLevel.Fatal },
            { Level.Error, LogLevel.Error },
            { Level.Debug, LogLevel.Debug },
            { Level.Warn, LogLevel.Warn },
            { Level.Fatal, LogLevel.Fatal },
            { Level.All, LogLevel.Trace },
            { Level.Critical, LogLevel.Fatal },
            { Level.Emergency, LogLevel.Fatal },
            { Level.Info, LogLevel.Info },
            { Level.Notice, LogLevel.Info },
            { Level.Severe, LogLevel.Error },
            { Level.Verbose, LogLevel.Trace }
        };

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (LevelMappings.TryGetValue(loggingEvent.Level, out var mappedLevel))
            {
                // The event carries the shared logger's name, not the name of the log4net logger
                // that raised it.
                Log.Log(new LogEventInfo(mappedLevel, Log.Name, loggingEvent.RenderedMessage));

                return;
            }

            // For an unmapped level, a warning first names the level, and then the message is
            // still forwarded at Error so it is not dropped.
            Log.Warn("There is no type mapping to handle the log4net level {Level}", loggingEvent.Level);
            Log.Log(new LogEventInfo(LogLevel.Error, Log.Name, loggingEvent.RenderedMessage));
        }
    }
}
