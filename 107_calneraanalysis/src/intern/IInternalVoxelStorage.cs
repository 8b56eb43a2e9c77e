using System.Drawing;
using calnera.analysis.core;
using calnera.analysis.runner;


namespace calnera.analysis.intern
{
    /// <summary>
    /// Internal interface for use of additional functionality of that storage, not to be used on public interfaces
    /// </summary>
    internal interface IInternalVoxelStorage : VoxelStorage
    {
        // These additional methods are required for general displacement calls.

        bool AllowsAccessToExtendedBounds { get; }

        /// <summary>
        // This enhances the bounds of the storage to the maximum extended bounds used in out-of-plane analysis scenarios.
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        Bounds4D GetExtendedBounds(ChannelIdentifier channel);

        // Read a window of an area larger than the available extended region of this and subsequent frames
        // around the given point.
        // Read a channel from the data source of the storage.
        //
        // The given dataBuffer must be of the correct size, that is:
        // bufferSize = extendedRegion.Width * extendedRegion.Height *
        // SizeOf(VoxelStorage.PixelType) * number(#frames)
        // If it is not, the call will fail.
        //
        // If the region goes out of the scope of the source data, the region will be cut and only the
        // real data will be read. The correct part in the buffer will get filled with the given data.
        // If the region goes out of the data for a 'none double' region, the storage should fill in the
        // parts with black color or whatever it assumes is correct for the data format which are missing.


        /// <summary>
        /// This overload has the advantage of optionally paintin the region around the scope's block with value 0
        /// </summary>
        void ReadExtendedChannel(Rectangle scaledExtendedBounds, nint dataBuffer, long bufferSize, Rectangle region, int t, int z, ChannelIdentifier channel, BorderHandlingMode borderHandling = BorderHandlingMode.None, IReaderWriterMetricFactory metricFactory = null);

    }
}
