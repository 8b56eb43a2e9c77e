using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Zenlelio.PA.TWX.Shared.Extensions
{
    /// <summary>
    /// Byte position of a StreamReader in its base stream that accounts for the characters the
    /// reader has buffered but not yet handed out, so a scan can resume exactly after the last line
    /// read.
    /// </summary>
    public static class StreamReaderExtensions
    {
        private static readonly BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Instance;

        private static object Field(StreamReader reader, string name)
        {
            // .NET Framework names the fields charPos/charLen/charBuffer, the newer runtime _charPos etc.
            var field = typeof(StreamReader).GetField(name, Flags) ?? typeof(StreamReader).GetField("_" + name, Flags);
            return field?.GetValue(reader) ?? throw new NotSupportedException($"StreamReader field {name} not found.");
        }

        public static long GetPosition(this StreamReader reader)
        {
            var charPos = (int)Field(reader, "charPos");
            var charLen = (int)Field(reader, "charLen");
            var charBuffer = (char[])Field(reader, "charBuffer");
            var unread = reader.CurrentEncoding.GetByteCount(charBuffer, charPos, charLen - charPos);
            return reader.BaseStream.Position - unread;
        }

        public static void SetPosition(this StreamReader reader, long position)
        {
            reader.DiscardBufferedData();
            reader.BaseStream.Seek(position, SeekOrigin.Begin);
        }
    }
}
