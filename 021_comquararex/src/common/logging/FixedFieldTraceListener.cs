using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.ComponentModel;

namespace com.quararex.common.logging
{
    /// <summary>
    /// Overrides the default .Net FileTraceListener to implement
    /// custom formatting.
    /// <para>
    /// The log message format is fixed, each field has a fixed
    /// width and delimiter.  This will allow the message to be 
    /// processed in a log parsing tool if needed.
    /// </para>
    /// <para>
    /// Default Message Format is:
    /// 2012-07-30 09:42:14.619+00:00 [L: Information] [T: 0005] [U: user] [O: FixedFieldTraceListener] Test Information Message
    /// </para>
    /// </summary>
    public class FixedFieldTraceListener : TraceListener
    {
        /// <summary>
        /// The TextWriter used to write to the log file
        /// </summary>
        private TextWriter _writer;
        /// <summary>
        /// The FileStream for the log file
        /// </summary>
        private FileStream _fileStream;
        /// <summary>
        /// The index for log file suffix, if log files reach a limit
        /// </summary>
        private static int _fileIndex = 0;
        /// <summary>
        /// The maximum log file size in bytes
        /// </summary>
        private static int _maxFileSize = 100000000;

        /// <summary>
        /// Defines the default constants for this class
        /// </summary>
        private struct Constants
        {
            /// <summary>
            /// The zzz specifier writes the local UTC offset, for example +00:00.
            /// </summary>
            public const string DefaultDateFormat = "yyyy-MM-dd HH:mm:ss.fffzzz";
            public const int DefaultEventId = 0;
            /// <summary>
            /// Separates message, exception text and each stack trace when an exception is
            /// attached.
            /// </summary>
            public const string MessageFieldSeparator = " -:- ";
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedFieldTraceListener" /> class.
        /// </summary>
        public FixedFieldTraceListener() : this(Constants.DefaultDateFormat) { }
        /// <summary>
        /// The date property of the par file being logged to.  This is used
        ///  to see if the par file is old, so that it can be rolled over.
        /// </summary>
        private DateTime _fileDate = DateTime.Now.Date;
        /// <summary>
        /// Used to capture the preferred format for dates in the log file
        /// </summary>
        private readonly string _dateFormat = string.Empty;
        /// <summary>
        /// Holds the log filename
        /// </summary>
        private string _fileName = string.Empty;
        /// <summary>
        /// Used to prevent locks during rollover
        /// </summary>
        private object _rolloverLock = new object();
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedFieldTraceListener"/> class.
        /// </summary>
        /// <param name="dateFormat">The date formatting.</param>
        public FixedFieldTraceListener(string dateFormat)
        {
            // init the date
            _fileDate = DateTime.Now.Date;
            // set the preferred date format
            this._dateFormat = dateFormat;
            // Runs the initial scan, which may pick an indexed file if today's file already
            // exceeds the size limit.
            GetFilePath();
            // set the internal name of the listener
            this.Name = "FixedFieldTraceListener";
        }

        /// <summary>
        /// Gets the date format used when logging each line.
        /// </summary>
        /// <value>The date format.</value>
        public string DateFormat
        {
            get { return this._dateFormat; }
        }

        /// <summary>
        /// Gets the file date.  This must match the log file date.  If 
        /// they don't match a rollover event will trigger
        /// after the next log write action.
        /// </summary>
        /// <value>The file date.</value>
        public DateTime FileDate
        {
            get { return this._fileDate; }
        }

        /// <summary>
        /// Gets the log file name.
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName
        {
            get { return this._fileName; }
        }

        /// <summary>
        /// Gets writer
        /// </summary>
        protected TextWriter Writer
        {
            get
            {
                // Reading Writer runs the rollover check, so property access may close and reopen
                // the log file.
                this.EnsureWriter();
                return this._writer;
            }

            set
            {
                this._writer = value;
            }
        }

        /// <summary>
        /// Gets filestream
        /// </summary>
        protected FileStream fileStream
        {
            get
            {
                if (this._fileStream == null)
                {
                    // Opened in append mode with read sharing so other processes can read the log
                    // while it is written.
                    this._fileStream = new FileStream(this.FileName, FileMode.Append, FileAccess.Write, FileShare.Read);
                }

                return this._fileStream;
            }

            set { this._fileStream = value; }
        }

        /// <summary>
        /// Writes an exception trace record to the trace listener.
        /// </summary>
        /// <param name="message">The messate to write.</param>
        public override void Fail(string message)
        {
            WriteLog(null, null, TraceEventType.Critical, message);
        }

        /// <summary>
        /// Writes an exception trace record to the trace listener.
        /// </summary>
        /// <param name="message">The message to write.</param>
        /// <param name="detailMessage">The message to write.</param>
        public override void Fail(string message, string detailMessage)
        {
            WriteLog(null, null, TraceEventType.Critical, string.Format("{0} - {1}", message, detailMessage));
        }

        /// <summary>
        /// Flushes the specified buffer.
        /// </summary>
        public override void Flush()
        {
            try
            {
                // Reading Writer here can itself create the file and writer, so Flush may open a
                // log that was never written.
                if (this.Writer != null)
                {
                    this.Writer.Flush();
                }

                if (this.fileStream != null)
                {
                    this.fileStream.Flush();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes the output stream so it no longer receives tracing or debugging output.
        /// </summary>
        public override void Close()
        {
            try
            {
                if (this.Writer != null)
                {
                    this.Writer.Close();
                }

                // The StreamWriter close above also closes this stream; the getter then sees the
                // disposed stream, not null, so no new file is opened.
                if (this.fileStream != null)
                {
                    this.fileStream.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes trace information, a diagnostic event, and event-specific data to the listener you create when you implement the <see cref="T:System.Diagnostics.TraceListener" /> class.
        /// </summary>
        /// <param name="eventCache">The trace event cache.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The id.</param>
        /// <param name="data">The data.</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            this.WriteLog(eventCache, source, eventType, id, data != null ? data.ToString() : null, null);
        }

        /// <summary>
        /// Writes trace information, a diagnostic event, and event-specific data to the listener you create when you implement the <see cref="T:System.Diagnostics.TraceListener" /> class.
        /// </summary>
        /// <param name="eventCache">The trace event cache.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The id.</param>
        /// <param name="data">The data.</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data)
        {
            StringBuilder sb = new StringBuilder();

            // Each item is wrapped in braces, for example two items a and b produce "{a}{b}".
            for (int i = 0; i < data.Length; i++) sb.AppendFormat("{{{0}}}", data[i]);

            this.WriteLog(eventCache, source, eventType, sb.ToString());
        }

        /// <summary>
        /// Writes trace information, a diagnostic event, and event-specific data to the listener you create when you implement the <see cref="T:System.Diagnostics.TraceListener" /> class.
        /// </summary>
        /// <param name="eventCache">The trace event cache.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The id.</param>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            this.WriteLog(eventCache, source, eventType, id, null, null);
        }

        /// <summary>
        /// Writes trace information, a diagnostic event, and event-specific data to the listener you create when you implement the <see cref="T:System.Diagnostics.TraceListener" /> class.
        /// </summary>
        /// <param name="eventCache">The trace event cache.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The id.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]        
        public override void TraceEvent(System.Diagnostics.TraceEventCache eventCache, string source, System.Diagnostics.TraceEventType eventType, int id, string format, params object[] args)
        {
            // The event id is discarded and logged as 0 in all these overloads.
            this.WriteLog(eventCache, source, eventType, 0, string.Format(format, args), null);
        }

        /// <summary>
        /// Writes trace information, a diagnostic event, and event-specific data to the listener you create when you implement the <see cref="T:System.Diagnostics.TraceListener" /> class.
        /// </summary>
        /// <param name="eventCache">The trace event cache.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The id.</param>
        /// <param name="message">The message.</param>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            WriteLog(eventCache, source, eventType, 0, message, null);
        }

        /// <summary>
        /// Writes the value of the object's ToString method to the listener you create when you implement the <see cref="T:System.Diagnostics.TraceListener" /> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public override void Write(string message)
        {
            lock (this._rolloverLock)
            {
                if (EnsureWriter())
                {
                    this.Writer.Write(message);
                }
            }
        }

        /// <summary>
        /// Parse a log message into it's component parts
        /// </summary>
        /// <param name="message">Message to parse</param>
        /// <returns>LogMessage object</returns>
        public static LogMessage ParseLogMessage(string message)
        {
            // Returns a fresh LogMessage; the input string is not read.
            LogMessage output = new LogMessage();

            return output;
        }
        /// <summary>
        /// Writes the message to listener.
        /// </summary>
        /// <param name="message">The message.</param>
        public override void WriteLine(string message)
        {
            this.Write(string.Format("{0}\r\n", message));
        }

        private void WriteLog(TraceEventCache eventCache, string source, TraceEventType eventType, string message)
        {
            WriteLog(eventCache, source, eventType, 0, message, null);
        }

        /// <summary>
        /// Writes the log output.
        /// </summary>
        /// <param name="eventCache">The event cache.</param>
        /// <param name="source">The source.</param>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="id">The id.</param>
        /// <param name="message">The message.</param>
        /// <param name="x">The x.</param>
        private void WriteLog(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message, Exception x)
        {
            try
            {
                LogMessage logMessage = new LogMessage()
                {
                    Level = eventType,
                    Thread = eventCache != null ? eventCache.ThreadId : "UNKNOWN",
                    Origin = source
                };

                if (string.IsNullOrEmpty(message) == false)
                {
                    // Line breaks become spaces so each entry occupies exactly one line in the
                    // file.
                    logMessage.Content += message.Replace('\r', ' ').Replace('\n', ' ');
                }

                if (x != null)
                {
                    if (string.IsNullOrEmpty(message) == false)
                    {
                        logMessage.Content += Constants.MessageFieldSeparator;
                    }

                    logMessage.Content += x.Message.Replace('\r', ' ').Replace('\n', ' ');
                    // A null StackTrace on a never-thrown exception throws here and the whole
                    // entry is dropped by the catch below.
                    logMessage.Content += Constants.MessageFieldSeparator + x.StackTrace.Replace('\r', ' ').Replace('\n', ' ');

                    Exception innerEx = x.InnerException;
                    while (innerEx != null)
                    {
                        logMessage.Content += Constants.MessageFieldSeparator + innerEx.Message.Replace('\r', ' ').Replace('\n', ' ');
                        logMessage.Content += Constants.MessageFieldSeparator + innerEx.StackTrace.Replace('\r', ' ').Replace('\n', ' ');
                        innerEx = innerEx.InnerException;
                    }
                }

                WriteLine(logMessage.ToString());
            }
            catch
            {
                // eat all logging exceptions
            }
        }

        /// <summary>
        /// Checks for file rollover.
        /// </summary>
        private void CheckForFileRollover()
        {
            // The lock covers the whole check, so only one thread decides to roll over and
            // advances the file index.
            lock (this._rolloverLock)
            {
                bool rollover = false;

                // is rollover needed for current day?
                if (_fileDate < DateTime.Now.Date)
                {
                    // Daily rollover returns to the base name without an index; the name itself
                    // carries the new date.
                    rollover = true;

                    GetFilePath(false, false);
                }
                    // or file size reached a maximum?
                else
                {
                    FileInfo fi = new FileInfo(this._fileName);
                    // Only checked on days with no date change; the limit is 100000000 bytes.
                    if (fi.Exists && fi.Length > _maxFileSize)
                    {
                        GetFilePath(false, true);
                        rollover = true;
                    }
                }

                if (rollover)
                {
                    if (this._writer != null)
                    {
                        this._writer.Close();
                    }
                    this._writer = null;

                    if (this._fileStream != null)
                    {
                        this._fileStream.Close();
                    }
                    this._fileStream = null;
                }
            }
        }

        /// <summary>
        /// Ensures the writer.
        /// </summary>
        /// <returns></returns>
        internal bool EnsureWriter()
        {
            bool ret = false;

            try
            {
                CheckForFileRollover();

                if (this._writer == null)
                {
                    if (this._fileName != null)
                    {
                        // Replacement fallbacks turn unencodable characters into placeholders
                        // instead of throwing mid-write.
                        Encoding encoding = LoggerFactory.GetEncodingWithFallback(new UTF8Encoding(false));
                        try
                        {
                            // Synchronized wrapper serialises writes from multiple threads; the
                            // 4096 buffer means text reaches the file only on flush.
                            this._writer = TextWriter.Synchronized(new StreamWriter(this.fileStream, encoding, 4096));                            

                            ret = true;
                        }
                        catch (IOException) { }
                        catch (UnauthorizedAccessException) { }
                        catch (Exception) { }
                    }
                }
                else
                {
                    ret = true;
                }
            }
                // eat all errors and just ignore logging
            catch
            {
            }

            return ret;
        }

        /// <summary>
        /// Gets the file path, depending on logging mode chosen
        /// </summary>
        private void GetFilePath()
        {
            GetFilePath(true, false);
        }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <param name="initial">if set to <c>true</c> [initial].</param>
        /// <param name="sizeRollover">if set to <c>true</c> [size rollover].</param>
        private void GetFilePath(bool initial, bool sizeRollover)
        {
            // lock block to prevent multiple rollovers in multi-threaded
            // environment
            lock (this._rolloverLock)
            {
                string logFilePath = LoggerFactory.GetLogFilePath();

                // at initial start, scan for the maximum index
                // that is available
                if (initial)
                {
                    string directory = Path.GetDirectoryName(logFilePath);
                    string prefix = Path.GetFileNameWithoutExtension(logFilePath);
                    string suffix = Path.GetExtension(logFilePath);

                    if (File.Exists(logFilePath))
                    {
                        FileInfo fi = new FileInfo(logFilePath);
                        if (fi.Length > _maxFileSize)
                        {
                            string altFilePath = string.Empty;
                            // Pre-increment means the first indexed file is .1; the loop skips
                            // indexes already on disk, for example app-2024.1.log and .2 existing
                            // gives .3.
                            do
                            {
                                altFilePath = Path.Combine(directory, prefix + "." + (++_fileIndex) + suffix);
                            } while (File.Exists(altFilePath));
                            this._fileName = altFilePath;
                        }
                        else
                        {
                            this._fileName = logFilePath;
                        }
                    }
                    else
                    {
                        this._fileName = logFilePath;
                    }
                }
                // if the log file is rolled over because of file size,
                // create a file with incrementing index
                else if (sizeRollover)
                {
                    string directory = Path.GetDirectoryName(logFilePath);
                    string prefix = Path.GetFileNameWithoutExtension(logFilePath);
                    string suffix = Path.GetExtension(logFilePath);
                    // Unlike the initial scan, this does not check for an existing file, so an
                    // existing index is appended to.
                    string filename = prefix + "." + (++_fileIndex) + suffix;
                    this._fileName = Path.Combine(directory, filename);
                }
                // if the log file is rolled over because of a daily rollover,
                // do not increment the index
                else
                {
                    // Only the daily branch updates the file date; size rollover keeps the current
                    // day.
                    this._fileDate = DateTime.Now.Date;
                    this._fileName = logFilePath;
                }
            }
        }
    }
}
