/*
 * Accumulates thread-safe totals of read and write calls, bytes moved and time spent, as reported
 * after each call by the metric-wrapping pixel readers and writers. The byte counts are whatever
 * the caller passes.
 */
using System;
using System.Threading;

namespace calnera.ImageAbstraction
{
    public class ReaderWriterMetric : IReaderWriterMetric
    {
        // Intermediate storage bytes + duration using Ticks
        private long m_readCount;
        private long m_writeCount;
        private long m_bytesRead;
        private long m_bytesWrite;
        /// <summary>
        /// Durations are kept as tick counts because Interlocked.Add works on long; they become
        /// TimeSpan values only when read.
        /// </summary>
        private long m_readDurationTicks;
        private long m_writeDurationTicks;

        public long ReadCount => m_readCount;

        public long WriteCount => m_writeCount;

        public long ReadBytes => m_bytesRead;

        public long WriteBytes => m_bytesWrite;

        public TimeSpan ReadDuration => TimeSpan.FromTicks(m_readDurationTicks);

        public TimeSpan WriteDuration => TimeSpan.FromTicks(m_writeDurationTicks);

        public void TrackRead(long bytes, TimeSpan duration)
        {
            // The three updates are separate atomic steps, so a concurrent reader may see the
            // count already raised before the bytes or the duration.
            Interlocked.Increment(ref m_readCount);
            Interlocked.Add(ref m_bytesRead, bytes);
            Interlocked.Add(ref m_readDurationTicks, duration.Ticks);
        }

        public void TrackWrite(long bytes, TimeSpan duration)
        {
            Interlocked.Increment(ref m_writeCount);
            Interlocked.Add(ref m_bytesWrite, bytes);
            Interlocked.Add(ref m_writeDurationTicks, duration.Ticks);
        }
    }
}
