/*
 * Creates a temporary voxel storage and lets callers reach it through their own channel
 * identifiers. The constructor chooses a unique file name and the compression, widens the extent's
 * cropped X/Y bounds to the complete bounds, and creates the storage with a copy of the channel
 * list rebuilt by position. It then maps each caller channel to the created storage's channel at
 * the same position. Every read, write and settings call translates its channel through this map
 * and forwards to the created storage; scope, document and frame timing are forwarded unchanged.
 */
using calnera.analysis.runner;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.ImageAbstraction;

namespace calnera.analysis.intern
{
    internal class RedirectedVoxelStorage : VoxelStorage
    {
        /// <summary>
        /// Set to null by Close, after which IsClosed reports true.
        /// </summary>
        private VoxelStorage m_voxelStorage;
        private Extent m_extent;
        /// <summary>
        /// Caller's channel to the created storage's channel; a channel not in the map makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<ChannelIdentifier, ChannelIdentifier> m_channelMapping;

        public RedirectedVoxelStorage(string documentName, IEnumerable<ChannelIdentifier> channels, Extent extent = null)
        {
            if (channels == null || !channels.Any() || channels.Any(ch => ch == null))
                throw new ArgumentException(string.Format("{0} is null or empty.", "channels"));

            // A blank document name means there is no existing document, which the AsInput
            // compression choice below treats as uncompressed.
            var existingDoc = String.IsNullOrWhiteSpace(documentName)
                                  ? null
                                  : AnalysisCore.Site.GetDocumentForFile(documentName, true);

            var vcp = new VoxelStorageCreateParams();
            // The unique file name is derived from the extent and the existing document, if any.
            vcp.DocumentName = StorageFactory.CreateUniqueVoxelStorageFilename(null, extent, existingDoc);
            vcp.Mode = VoxelStorageCreateMode.Temporary;

            // AsInput uses Gzip only when the existing document's image container is
            // Gzip-compressed; a missing document or container gives no compression.
            switch (AnalysisPreferences.Get().GZipCompression)
            {
                case AnalysisGZipCompression.Always:
                    vcp.Compression = KnownImageCompressions.Gzip;
                    break;
                case AnalysisGZipCompression.Never:
                    vcp.Compression = KnownImageCompressions.None;
                    break;
                case AnalysisGZipCompression.AsInput:
                    var c = existingDoc?.ImageContainer;
                    if (c == null || c.Compression != KnownImageCompressions.Gzip)
                        vcp.Compression = KnownImageCompressions.None;
                    else
                        vcp.Compression = KnownImageCompressions.Gzip;
                    break;
            }

            // The clone keeps the caller's extent unchanged; the crop is then widened on X and Y
            // only, so Z and T stay cropped.
            m_extent = extent.Clone();
            var bounds = m_extent.CroppedBounds;
            bounds.X1 = m_extent.CompleteBounds.X1;
            bounds.X2 = m_extent.CompleteBounds.X2;
            bounds.Y1 = m_extent.CompleteBounds.Y1;
            bounds.Y2 = m_extent.CompleteBounds.Y2;
            m_extent.CroppedBounds = bounds;

            m_extent.Channels = channels.ToArray();

            var ex = m_extent.Clone();
            // The created storage gets copies of the channels, each built from its list position i
            // and its Id, while m_extent keeps the caller's identifiers.
            ex.Channels = m_extent.Channels.Select((ch, i) => new ChannelIdentifier(ch.Id, ch.Name, ch.OperationName, ch.PixelType, ch.Gradient, i, ch.Id, ch.ParentId, ch.ReplacesParent)).ToArray();

            m_voxelStorage = StorageFactory.InternalCreateVoxelStorage(vcp, ex, null);

            // Pairs channels by position, so the caller's channel at index 1 maps to the created
            // storage's channel at index 1; duplicate channels make ToDictionary throw.
            m_channelMapping = m_extent.Channels.Select((ch, i) => new {ch, i}).ToDictionary(chi => chi.ch, chi => m_voxelStorage.Extent.Channels[chi.i]);
        }

        public Extent Extent
        {
            get { return m_extent; }
        }

        public bool IsReadOnly
        {
            get { return m_voxelStorage.IsReadOnly; }
        }

        public void ReadChannel(IntPtr dataBuffer, long bufferSize, Rectangle region,
            int frame, int plane, ChannelIdentifier channel,
            BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            m_voxelStorage.ReadChannel(dataBuffer, bufferSize, region,
                frame, plane, m_channelMapping[channel],
                borderHandling, metricFactory);
        }

        public void ReadChannel(Rectangle region, Array buffer, int index, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            m_voxelStorage.ReadChannel(region, buffer, index, frame, plane, m_channelMapping[channel], borderHandling, metricFactory);
        }

        public void ReadZoomedChannel(Rectangle zoomedScopeBounds, IntPtr dataBuffer, long bufferSize, Rectangle region,
            int frame, int plane, ChannelIdentifier channel,
            BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            m_voxelStorage.ReadZoomedChannel(zoomedScopeBounds, dataBuffer, bufferSize, region,
                frame, plane, m_channelMapping[channel],
                borderHandling, metricFactory);
        }

        public void ReadZoomedChannel(Rectangle zoomedScopeBounds, Rectangle region, Array buffer, int index, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling,
            IReaderWriterMetricFactory metricFactory)
        {
            m_voxelStorage.ReadZoomedChannel(zoomedScopeBounds, region, buffer, index, frame, plane, m_channelMapping[channel], borderHandling, metricFactory);
        }

        public void WriteChannelData(IntPtr dataBuffer, long bufferSize, Rectangle region,
            int frame, int plane, ChannelIdentifier channel,
            IReaderWriterMetricFactory metricFactory)
        {
            m_voxelStorage.WriteChannelData(dataBuffer, bufferSize, region,
                frame, plane, m_channelMapping[channel],
                metricFactory);
        }

        public void WriteChannelData(Array buffer, int index, Rectangle region, int frame, int plane, ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory)
        {
            m_voxelStorage.WriteChannelData(buffer, index, region, frame, plane, m_channelMapping[channel], metricFactory);
        }

        #region Input

        public IImage5D Scope
        {
            get { return m_voxelStorage.Scope; }
        }

        public IDocument Document
        {
            get { return m_voxelStorage.Document; }
        }

        public bool IsClosed
        {
            get { return m_voxelStorage == null || m_voxelStorage.IsClosed; }
        }

        /// <summary>
        /// Closes and releases the created storage only once; later calls skip it but still report
        /// completion.
        /// </summary>
        public void Close(IErrorHandler errorHandler, bool revertChanges, bool saveChanges, IProgressMonitor monitor)
        {
            if (!IsClosed && m_voxelStorage != null)
            {
                m_voxelStorage.Close(errorHandler, revertChanges, saveChanges, monitor);
                m_voxelStorage = null;
            }
            // Done is called whether or not anything was closed, so the monitor must not be null.
            monitor.Done();
        }

        public virtual PixelSize GetPixelSize()
        {
            return Scope.PixelSize;
        }

        public PixelType GetPixelType()
        {
            return Scope.PixelType;
        }

        public ChannelSettings GetChannelSettings(ChannelIdentifier channel)
        {
            return m_voxelStorage.GetChannelSettings(m_channelMapping[channel]);
        }

        public void SetChannelSettings(ChannelIdentifier channel, ChannelSettings settings)
        {
            m_voxelStorage.SetChannelSettings(m_channelMapping[channel], settings);
        }

        public bool HasEquidistantFrames
        {
            get { return m_voxelStorage.HasEquidistantFrames; }
        }

        public TimeSpan FrameInterval
        {
            get { return m_voxelStorage.FrameInterval; }
        }

        public void SetEquidistantFrameTime(DateTime firstFrame, TimeSpan interval)
        {
            m_voxelStorage.SetEquidistantFrameTime(firstFrame, interval);
        }

        public TimeSpan GetFrameTime(int frame)
        {
            return m_voxelStorage.GetFrameTime(frame);
        }

        public void SetFrameTime(int frame, TimeSpan dateTime)
        {
            m_voxelStorage.SetFrameTime(frame, dateTime);
        }

        #endregion Input
    }
}
