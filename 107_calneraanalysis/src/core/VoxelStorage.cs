using System;
using System.Diagnostics.CodeAnalysis;

using calnera.ImageAbstraction;
using calnera.analysis.runner;

namespace calnera.analysis.core
{
    /// <summary>
    /// How a voxel storage is opened or created; OpenReadonly results in IsReadOnly returning true.
    /// </summary>
    public enum VoxelStorageCreateMode
    {
        NewDocument,
        NewScope,
        OpenForWrite,
        OpenReadonly,
        Temporary,
        NewChannels
    }

    public interface VoxelStorage : Storage
    {
        /// <summary>
        /// Returns whether the storage was opened in readonly mode.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Should be in the IImage5D.GetPixelSize().
        /// </summary>
        PixelSize GetPixelSize();

        /// <summary>
        /// Should be in the IImage5D.GetPixelType().
        /// </summary>
        PixelType GetPixelType();

        /// <summary>
        /// Read a channel from the data source of the storage.
        /// </summary>
        /// <remarks>
        /// The given dataBuffer must be of the correct size, that is:
        /// bufferSize = region.Width * region.Height *
        /// SizeOf(VoxelStorage.PixelType) * number(#frames)
        /// If it is not, the call will fail.
        /// </remarks>
        /// <param name="metricFactory">For benchmarking: Optionally provide the metric that is to
        ///  be used for the read operation (if null, a default metric shall be used)</param>
        void ReadChannel(nint dataBuffer, long bufferSize, System.Drawing.Rectangle region, int t, int z, ChannelIdentifier channel, BorderHandlingMode borderHandling = BorderHandlingMode.None, IReaderWriterMetricFactory? metricFactory = null);
        /// <summary>
        /// Array overload: index is the start offset in buffer, and the same size rule applies to
        /// what remains from index onward.
        /// </summary>
        void ReadChannel(System.Drawing.Rectangle region, Array buffer, int index, int t, int z, ChannelIdentifier channel, BorderHandlingMode borderHandling = BorderHandlingMode.None, IReaderWriterMetricFactory? metricFactory = null);

        /// <summary>
        ///  ReadZoomed: Puts Pixel from ZoomedScopeRegion into Buffer which has the size of SourceRegion
        ///	 scaledBounds: the bounds of the buffer
        ///	 dataBuffer: the buffer pointer
        ///  bufferSize: size of the buffer in bytes
        ///	 region: the source region (size of the buffer)
        ///  t, z: frame in t & z 
        ///  channel: the source channel
        ///  borderHandling: How to handle the special case when part of the region lie outside of the
        ///                  scope bounds. None means the contents for those parts are undefined. Padded
        ///                  means it's initialized with the image's "fill value". MirrorPadded pads with
        ///                  mirrored values from within the scope instead.
        /// </summary>
        /// <param name="metricFactory">For benchmarking: Optionally provide the metric that is to
        ///  be used for the read operation (if null, a default metric shall be used)</param>
        void ReadZoomedChannel(System.Drawing.Rectangle scaledBounds, nint dataBuffer, long bufferSize, System.Drawing.Rectangle region, int t, int z, ChannelIdentifier channel, BorderHandlingMode borderHandling = BorderHandlingMode.None, IReaderWriterMetricFactory? metricFactory = null);
        /// <summary>
        /// Array overload of the zoomed read, writing from offset index in buffer.
        /// </summary>
        void ReadZoomedChannel(System.Drawing.Rectangle scaledBounds, System.Drawing.Rectangle region, Array buffer, int index, int t, int z, ChannelIdentifier channel, BorderHandlingMode borderHandling = BorderHandlingMode.None, IReaderWriterMetricFactory? metricFactory = null);

        /// Write the given dataBuffer to the frame t and z for the specific storage scope into the data source.
        /// The given dataBuffer must be of the correct size, that is:
        /// bufferSize = region.Width * region.Height * SizeOf(VoxelStorage.PixelType)
        /// If it is not, the call will fail.
        /// The given frame index (t and z) has to be one of the indices of the scopes in IDocument.Scopes (except for
        /// scopes with the flag ScopeIsEasyMovie, where the frames arn't preloaded in the scope collection). The same goes
        /// for the channel index and the document channel's indices. If there is no region to write (width or height is
        /// zero), do not write at all to make sure that the buffer is not 'zero'.
        /// Implementation notes: Do the writing here, which was maybe in the preparation done. The buffer is owned by the
        /// caller of this method, that means this method should not keep any references / pointers to the buffer.
        /// <param name="metricFactory">For benchmarking: Optionally provide the metric that is to
        ///  be used for the read operation (if null, a default metric shall be used)</param>
        void WriteChannelData(nint dataBuffer, long bufferSize, System.Drawing.Rectangle region, int t, int z, ChannelIdentifier channel, IReaderWriterMetricFactory? metricFactory = null);
        /// <summary>
        /// Array overload of the write; index is the start offset in buffer.
        /// </summary>
        void WriteChannelData(Array buffer, int index, System.Drawing.Rectangle region, int t, int z, ChannelIdentifier channel, IReaderWriterMetricFactory? metricFactory = null);

        ChannelSettings GetChannelSettings(ChannelIdentifier channelIdentifier);

        void SetChannelSettings(ChannelIdentifier channelIdentifier, ChannelSettings settings);

        /// <summary>
        /// When true, frame times follow FrameInterval; otherwise use GetFrameTime for each frame.
        /// </summary>
        bool HasEquidistantFrames { get; }

        TimeSpan FrameInterval { get; }

        /// <summary>
        /// Frame times follow from this as firstFrame + frame * interval; for example, an interval
        /// of 2 s gives frame 3 at 6 s.
        /// </summary>
        void SetEquidistantFrameTime(DateTime firstFrame, TimeSpan interval);

        TimeSpan GetFrameTime(int frame);

        /// <summary>
        /// The time is stored as an offset, a TimeSpan, despite the parameter name.
        /// </summary>
        void SetFrameTime(int frame, TimeSpan dateTime);
    }
}
