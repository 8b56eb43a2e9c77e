using System.Diagnostics;
using System.Reflection;
using System.IO;
using System;
using System.Text;

namespace com.quararex.common.logging
{
    /// <summary>
    /// Base class for providing logging facilities
    /// </summary>
    public static class LoggerFactory
    {
        /// <summary>
        /// Static flag shared by every caller; not synchronised, so a change may be seen late by
        /// other threads.
        /// </summary>
        static private bool disableLogging = false;

        /// <summary>
        /// Suppress all logging calls
        /// </summary>
        public static void eatLogs()
        {
            disableLogging = true;
        }

        /// <summary>
        /// Enable all logging
        /// </summary>
        public static void allLogs()
        {
            disableLogging = false;
        }
        
        static private string _delimiter = ",";
        /// <summary>
        /// Delimiter used for log file fields
        /// </summary>
        public static string LogFileDelimiter { get { return _delimiter; } }

        /// <summary>
        /// The default application name, if not set by the application
        /// </summary>
        static private string _applicationName = "DotNetSdk";
        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public static string ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName = value; }
        }

        /// <summary>
        /// Defines the constants for this class
        /// </summary>
        private static class Constants
        {
            public const string LogFileDateFormat = "yyyy-MMM-dd";
            public const string LogFileExtension = "log";
            public const string LogFileFormat = "{0}-{1}.log";
            public const string ApplicationDefaultName = "DotNetSdk";

            public const string DefaultLogFolder = "logs";
        }

        /// <summary>
        /// Get a logger to log with
        /// 
        /// Returns a logger based upon the type of the object passed in as the exemplar
        /// </summary>
        /// <param name="type">Type</param>
        /// <returns>Log object</returns>
        public static TraceSource getLogger(Type type)
        {
            // A new TraceSource per call; its listeners and switch come from configuration under
            // the type's full name.
            TraceSource tracer = new TraceSource(type.FullName);

            return tracer;
        }

        /// <summary>
        /// Logs the specified tracer.
        /// </summary>
        /// <param name="tracer">The tracer.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="message">The message.</param>
        public static void Log(TraceSource tracer, TraceEventType eventType, string message)
        {
            // Each call flushes the source, so every entry is written through immediately at the
            // cost of speed.
            if (disableLogging) return;
            
            tracer.TraceData(eventType, 0, message);
            tracer.Flush();
        }

        /// <summary>
        /// Logs the specified tracer.
        /// </summary>
        /// <param name="tracer">The tracer.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        public static void Log(TraceSource tracer, TraceEventType eventType, string format, params object[] args)
        {
            if (disableLogging) return;

            // A format string with unmatched braces throws FormatException to the caller.
            Log(tracer, eventType, string.Format(format, args));
        }

        /// <summary>
        /// Logs the specified tracer.
        /// </summary>
        /// <param name="tracer">The tracer.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="message">The message.</param>
        /// <param name="x">The x.</param>
        public static void Log(TraceSource tracer, TraceEventType eventType, string message, Exception x)
        {
            if (disableLogging) return;

            // A null exception throws NullReferenceException here.
            Log(tracer, eventType, string.Format("{0} : {1}", message, x.ToString()));
        }

        /// <summary>
        /// Logs the specified tracer.
        /// </summary>
        /// <param name="tracer">The tracer.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="x">The x.</param>
        public static void Log(TraceSource tracer, TraceEventType eventType, Exception x)
        {
            if (disableLogging) return;

            Log(tracer, eventType, x.ToString());
        }

        /// <summary>
        /// Gets the log file path.
        /// </summary>
        /// <returns></returns>
        public static string GetLogFilePath()
        {
            // Logs sit beside the executing assembly, so the process needs write access to that
            // folder.
            string logDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // get the path for the "logs" directory
            logDirectory = Path.Combine(logDirectory, Constants.DefaultLogFolder);

            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }

            // The date in the name makes each day a separate file, for example
            // DotNetSdk-2024-Jan-05.log with MMM in the current culture.
            return Path.Combine(logDirectory, string.Format(Constants.LogFileFormat, ApplicationName, 
                DateTime.Now.ToString(Constants.LogFileDateFormat)));
        }

        /// <summary>
        /// Returns a clone of the passed encoding with its encoder and decoder
        /// fallbacks set to replacement fallbacks.
        /// </summary>
        /// <param name="encoding">The encoding.</param>
        /// <returns></returns>
        public static System.Text.Encoding GetEncodingWithFallback(System.Text.Encoding encoding)
        {
            // Clone is needed because the fallback setters throw on a read-only shared encoding
            // instance.
            System.Text.Encoding fallbackEncoding = (System.Text.Encoding)encoding.Clone();
            fallbackEncoding.EncoderFallback = EncoderFallback.ReplacementFallback;
            fallbackEncoding.DecoderFallback = DecoderFallback.ReplacementFallback;
            return fallbackEncoding;
        }
        
    }
}
