using System.Diagnostics.Tracing;


namespace Zenlelio.Micro.Imaging.Codecs
{
    /// <summary>
    /// Payload for the ZisRawFileSetFlushed event.
    /// </summary>
    /// <remarks>The event is fired whenever a certain quantity of writes to the zisraw file have been completed and the zisraw file itself is completely consistent.
    /// </remarks>
    [EventData]
    public class ZisRawFileSetFlushedEventData
    {
        /// <summary>
        /// The value is taken as passed and is not checked, so zero or negative counts reach the
        /// event unchanged.
        /// </summary>
        public ZisRawFileSetFlushedEventData(long writesBeforeFlushed) {
            this.WritesBeforeFlushed = writesBeforeFlushed;
        }

        /// <summary>
        /// The number of write operations on the zisraw file that has been completed and has been propagated to disk.
        /// </summary>
        public long WritesBeforeFlushed { get; }
    }
}
