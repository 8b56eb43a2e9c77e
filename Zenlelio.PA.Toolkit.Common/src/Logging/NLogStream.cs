using System;
using System.IO;
using System.Text;
using NLog;

namespace Zenlelio.PA.Toolkit.Common.Logging
{
    /// <summary>
    /// A write-only stream that sends each written line to an NLog logger (trace level), so a
    /// TextWriter-based trace (for example the SignalR client's) ends up in the log.
    /// </summary>
    public class NLogStream : Stream
    {
        private readonly ILogger _logger;
        private readonly StringBuilder _line = new StringBuilder();
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();

        public NLogStream() : this(LogManager.GetLogger("NLogStream"))
        {
        }

        public NLogStream(ILogger logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var chars = new char[_decoder.GetCharCount(buffer, offset, count)];
            _decoder.GetChars(buffer, offset, count, chars, 0);
            lock (_line)
            {
                foreach (var c in chars)
                {
                    if (c == '\n')
                    {
                        _logger.Trace(_line.ToString().TrimEnd('\r'));
                        _line.Clear();
                    }
                    else
                    {
                        _line.Append(c);
                    }
                }
            }
        }

        public override void Flush()
        {
            lock (_line)
            {
                if (_line.Length == 0) return;
                _logger.Trace(_line.ToString());
                _line.Clear();
            }
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
