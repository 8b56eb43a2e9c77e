using System.Globalization;
using Microsoft.Extensions.Logging;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// The log of one class: writes the entries at or above <see cref="MinimumLevel"/> to
    /// <see cref="System.Diagnostics.Trace"/>, each prefixed with the level and the name of the logging class.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly string name;

        public Logger(Type type)
            : this(type?.FullName ?? string.Empty)
        {
        }

        public Logger(string name)
        {
            this.name = name ?? string.Empty;
        }

        /// <summary>The lowest level written; <see cref="LogLevel.Information"/> unless set.</summary>
        public static LogLevel MinimumLevel { get; set; } = LogLevel.Information;

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None && logLevel >= MinimumLevel;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!this.IsEnabled(logLevel))
            {
                return;
            }

            string text = logLevel.ToString().ToUpperInvariant() + " " + this.name + " - " + (formatter != null ? formatter(state, exception) : Convert.ToString(state, CultureInfo.InvariantCulture));
            if (exception != null)
            {
                text += Environment.NewLine + exception;
            }

            System.Diagnostics.Trace.WriteLine(text);
        }
    }

    /// <summary>The log4net-style calls the library makes on an <see cref="ILogger"/>.</summary>
    public static class LoggerExtensions
    {
        public static bool IsTraceEnabled(this ILogger logger) => logger.IsEnabled(LogLevel.Trace);

        public static bool IsDebugEnabled(this ILogger logger) => logger.IsEnabled(LogLevel.Debug);

        public static bool IsInfoEnabled(this ILogger logger) => logger.IsEnabled(LogLevel.Information);

        public static void Trace(this ILogger logger, object message, Exception exception = null) => Write(logger, LogLevel.Trace, message, exception);

        public static void Debug(this ILogger logger, object message, Exception exception = null) => Write(logger, LogLevel.Debug, message, exception);

        public static void Info(this ILogger logger, object message, Exception exception = null) => Write(logger, LogLevel.Information, message, exception);

        public static void Warn(this ILogger logger, object message, Exception exception = null) => Write(logger, LogLevel.Warning, message, exception);

        public static void Error(this ILogger logger, object message, Exception exception = null) => Write(logger, LogLevel.Error, message, exception);

        public static void Fatal(this ILogger logger, object message, Exception exception = null) => Write(logger, LogLevel.Critical, message, exception);

        public static void TraceFormat(this ILogger logger, string format, params object[] args) => WriteFormat(logger, LogLevel.Trace, format, args);

        public static void DebugFormat(this ILogger logger, string format, params object[] args) => WriteFormat(logger, LogLevel.Debug, format, args);

        public static void InfoFormat(this ILogger logger, string format, params object[] args) => WriteFormat(logger, LogLevel.Information, format, args);

        public static void WarnFormat(this ILogger logger, string format, params object[] args) => WriteFormat(logger, LogLevel.Warning, format, args);

        public static void ErrorFormat(this ILogger logger, string format, params object[] args) => WriteFormat(logger, LogLevel.Error, format, args);

        private static void WriteFormat(ILogger logger, LogLevel level, string format, object[] args)
        {
            if (logger == null || !logger.IsEnabled(level))
            {
                return;
            }

            Write(logger, level, string.Format(CultureInfo.InvariantCulture, format, args), null);
        }

        private static void Write(ILogger logger, LogLevel level, object message, Exception exception)
        {
            if (logger == null || !logger.IsEnabled(level))
            {
                return;
            }

            if (message is Exception ex && exception == null)
            {
                exception = ex;
                message = ex.Message;
            }

            logger.Log(level, default(EventId), message, exception, (m, e) => Convert.ToString(m, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>Measures the time of a section of code and writes it to the log of the given class at trace level when disposed.</summary>
    public sealed partial class TimingSection : IDisposable
    {
        private readonly ILogger logger;
        private readonly string section;
        private readonly string category;
        private string stoppedText;
        private readonly System.Diagnostics.Stopwatch stopwatch = System.Diagnostics.Stopwatch.StartNew();

        public TimingSection(Type type, int id, string section, string category)
        {
            this.logger = new Logger(type);
            this.Id = id;
            this.section = section;
            this.category = category;
        }

        public TimingSection(object owner, int id, string section, string category)
            : this(owner?.GetType() ?? typeof(object), id, section, category)
        {
        }

        public int Id { get; }

        public TimeSpan Elapsed => this.stopwatch.Elapsed;

        /// <summary>The stopwatch measuring the section.</summary>
        public System.Diagnostics.Stopwatch Stopwatch => this.stopwatch;

        /// <summary>Stops the measurement and writes it to the log.</summary>
        public void Stop()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (!this.stopwatch.IsRunning)
            {
                return;
            }

            this.stopwatch.Stop();
            if (this.logger.IsTraceEnabled())
            {
                this.logger.TraceFormat("[{0}] {1} #{2}: {3:F3} ms", this.category, this.stoppedText ?? this.section, this.Id, this.stopwatch.Elapsed.TotalMilliseconds);
            }
        }
    }
}
