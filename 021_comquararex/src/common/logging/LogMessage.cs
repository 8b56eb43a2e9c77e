using System;
using System.Diagnostics;
using System.Text;

namespace com.quararex.common.logging
{
    /// <summary>
    /// Message structure for a log message
    /// </summary>
    public class LogMessage
    {
        /// <summary>
        /// Defines the constants used
        /// </summary>
        private struct Constants
        {
            /// <summary>
            /// The Z here is a literal letter, not an offset, and the timestamp is local time, so
            /// the suffix does not mean UTC.
            /// </summary>
            public const string DefaultDateFormat = "yyyy-MM-dd HH:mm:ss.fffZ";
            public const string FieldDelimiter = " ";
        }

        /// <summary>
        /// The time stamp
        /// </summary>
        private DateTime _timestamp = DateTime.Now;
        /// <summary>
        /// The trace level of the message
        /// </summary>
        private TraceEventType _level = TraceEventType.Error;
        /// <summary>
        /// The thread that logged the message
        /// </summary>
        private string _thread = "UNKNOWN";
        /// <summary>
        /// The user context the message was logged in
        /// </summary>
        private string _user = Environment.UserName;
        /// <summary>
        /// The module sending the log message
        /// </summary>
        private string _origin = "";
        /// <summary>
        /// Any string based content that could not be interpreted into
        /// one of the header fields.
        /// </summary>
        private string _content = "";
        
        /// <summary>
        /// fixed format used to print date column
        /// </summary>
        private static readonly string DateTimeColumnFormat = "{0}";
        /// <summary>
        /// fixed format used to print level column
        /// </summary>
        private static readonly string LevelColumnFormat = "[L: {0}]";
        /// <summary>
        /// fixed format used to print thread column
        /// </summary>
        private static readonly string ThreadColumnFormat = "[T: {0}]";
        /// <summary>
        /// fixed format used to print user column
        /// </summary>
        private static readonly string UserColumnFormat = "[U: {0}]";
        /// <summary>
        /// fixed format used to print origin column
        /// </summary>
        private static readonly string OriginColumnFormat = "[O: {0}]";

        /// <summary>
        /// Time stamp of the log entry
        /// </summary>
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        /// <summary>
        /// Level of trace message
        /// </summary>
        public TraceEventType Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// Thread that log message originated on
        /// </summary>
        public string Thread
        {
            get { return _thread; }
            set { _thread = value; }
        }

        /// <summary>
        /// User logged message
        /// </summary>
        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// Gets or sets the origin.
        /// </summary>
        /// <value>The origin.</value>
        public string Origin
        {
            get { return _origin; }
            set { _origin = value; }
        }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>The content.</value>
        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }

        /// <summary>
        /// Writes the message to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat(DateTimeColumnFormat, this.Timestamp.ToString(Constants.DefaultDateFormat));
            sb.Append(Constants.FieldDelimiter);
            // Level prints the enum name, for example [L: Information].
            sb.Append(string.Format(LevelColumnFormat, this.Level));
            sb.Append(Constants.FieldDelimiter);
            sb.AppendFormat(ThreadColumnFormat, this.Thread);
            sb.Append(Constants.FieldDelimiter);
            sb.Append(string.Format(UserColumnFormat, this.User));
            sb.Append(Constants.FieldDelimiter);
            sb.Append(string.Format(OriginColumnFormat, this.Origin));
            sb.Append(Constants.FieldDelimiter);
            // Content is last and unbracketed so it may contain any characters without breaking
            // the fixed fields before it.
            sb.Append(Content);

            return sb.ToString();
        }
    }
}
