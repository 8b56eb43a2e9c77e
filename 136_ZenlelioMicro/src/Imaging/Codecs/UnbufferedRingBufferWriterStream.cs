using System;
using System.IO;
using System.Runtime.InteropServices;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Imaging.Utilities
{
    /// <summary>
    /// A write stream over the native unbuffered ring-buffer writer (URB) of the native library:
    /// data is appended through the ring buffer, positions before the end are overwritten
    /// synchronously. Reading is not supported.
    /// </summary>
    public sealed class UnbufferedRingBufferWriterStream : Stream
    {
        private IUnbufferedWriter writer;
        private long position;
        private long length;

        private UnbufferedRingBufferWriterStream(IUnbufferedWriter writer)
        {
            this.writer = writer;
            length = (long)writer.FileSize;
        }

        /// <summary>The stream, or null when the native writer is not available or refuses the file.</summary>
        public static Stream Create(string fileName, bool overwriteExisting, bool increaseWriterThreadPriority, int writeOutSize, int ringBufferSize, int sectorSize)
        {
            try
            {
                var options = new UrbCreateOptions
                {
                    FileName = fileName,
                    OverwriteExisting = overwriteExisting,
                    IncreaseWriterThreadPriority = increaseWriterThreadPriority,
                    WriteOutSize = writeOutSize,
                    RingBufferSize = ringBufferSize,
                    SectorSize = sectorSize,
                    ShareRead = true,
                };
                IUnbufferedWriter writer = Factory.CreateUnbufferedWriterFactory().CreateUrbWriter(options);
                return writer == null ? null : new UnbufferedRingBufferWriterStream(writer);
            }
            catch (Exception ex) when (ex is UrbException || ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is NotSupportedException || ex is InvalidOperationException)
            {
                return null;
            }
        }

        public override bool CanRead => false;

        public override bool CanSeek => true;

        public override bool CanWrite => writer != null;

        public override long Length => length;

        public override long Position
        {
            get => position;
            set => position = value;
        }

        public override void Flush()
        {
            writer?.Flush(true);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("The ring-buffer writer cannot read.");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    position = offset;
                    break;
                case SeekOrigin.Current:
                    position += offset;
                    break;
                default:
                    position = length + offset;
                    break;
            }

            return position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("The ring-buffer writer grows by appending only.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                IntPtr ptr = new IntPtr(handle.AddrOfPinnedObject().ToInt64() + offset);
                if (position >= length)
                {
                    writer.AppendSync((ulong)position, ptr, (uint)count);
                }
                else
                {
                    writer.OverwriteSync((ulong)position, ptr, (uint)count);
                }
            }
            finally
            {
                handle.Free();
            }

            position += count;
            length = Math.Max(length, position);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                writer?.Dispose();
                writer = null;
            }

            base.Dispose(disposing);
        }
    }
}
