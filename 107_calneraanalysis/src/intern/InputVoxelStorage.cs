/*
 * Presents a fixed set of channels, each possibly held by a different upstream voxel storage, as a
 * single read-only storage with its own extent. Initialize resolves each requested channel to a
 * storage/channel pair, checks that every pair shares the same original region and size, and
 * records per-pair offsets relative to this extent. Every read then looks up the pair, shifts
 * frame, plane and usually the region by that pair's offsets, and forwards the call to the source
 * storage with the source's own channel identifier. Scope, document, frame timing and closing all
 * go to the primary storage, which is the first pair's storage. All setters and writes throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.ImageAbstraction;
using calnera.analysis.runner;

namespace calnera.analysis.intern
{
    internal class InputVoxelStorage : VoxelStorage, IInternalVoxelStorage
    {
        /// <summary>
        /// The input port whose extent and owner supply this storage's extent and default metric
        /// factory.
        /// </summary>
        protected InputPort m_inputPort;
        /// <summary>
        /// Storage that answers scope, document, closed state and frame timing queries; set in
        /// Initialize and may be replaced by a subclass.
        /// </summary>
        protected VoxelStorage m_primaryStorage;
        /// <summary>
        /// Maps each requested channel to the source storage and source channel that hold its data,
        /// plus the offsets between that source and this extent.
        /// </summary>
        protected IDictionary<ChannelIdentifier, VoxelStorageChannelPair> m_allStorages;
        /// <summary>
        /// Only when true does Close close the primary storage; it stays false unless a subclass
        /// sets it, so this class does not close storages it was handed.
        /// </summary>
        protected bool m_closePrimaryStorage;
        /// <summary>
        /// Fallback metric factory, used whenever a read call passes a null factory.
        /// </summary>
        private IReaderWriterMetricFactory m_metricFactory;

        public InputVoxelStorage(InputPort inputPort, IEnumerable<ChannelIdentifier> channels, bool removeOffset)
        {
            // Rejects a null or empty sequence and any null entry before the channels are
            // resolved.
            if (channels == null || !channels.Any() || channels.Any(ch => ch == null))
                throw new ArgumentException(string.Format("{0} is null or empty.", "channels"));
            ChannelIdentifier[] requestedChannels = channels.ToArray();

            // Each channel's source is found through the input port; a channel with no source
            // makes Initialize throw.
            Initialize(inputPort, requestedChannels, removeOffset, ch => VoxelStorageChannelPair.GetVoxelStorage(inputPort, ch));
        }

        protected InputVoxelStorage()
        {
        }

        #region Extent

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Clone of the input port's extent with the requested channel list, and with its offset
        /// removed when asked.
        /// </summary>
        public Extent Extent { get; private set; }

        #endregion Extent

        #region Input

        public IImage5D Scope
        {
            get { return m_primaryStorage.Scope; }
        }

        public IDocument Document
        {
            get { return m_primaryStorage.Document; }
        }

        public bool IsClosed
        {
            get { return m_primaryStorage.IsClosed; }
        }

        /// <summary>
        /// Closing may leave the primary storage open, because it is closed only when
        /// m_closePrimaryStorage is set.
        /// </summary>
        public void Close(IErrorHandler errorHandler, bool revertChanges, bool saveChanges, IProgressMonitor monitor)
        {
            if (m_closePrimaryStorage)
                m_primaryStorage.Close(errorHandler, revertChanges, saveChanges, monitor);
        }

        public PixelSize GetPixelSize()
        {
            return Scope.PixelSize;
        }

        public PixelType GetPixelType()
        {
            return Scope.PixelType;
        }

        public void ReadChannel(IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            VoxelStorageChannelPair storageChannelPair;
            // A channel that is not in this storage is skipped silently, so the buffer is left
            // untouched.
            if (m_allStorages.TryGetValue(channel, out storageChannelPair))
            {
                // Moves the region, frame and plane from this extent's coordinates into the source
                // storage's coordinates before reading.
                region = ApplyOffset(storageChannelPair, region, ref frame, ref plane);
                storageChannelPair.Storage.ReadChannel(dataBuffer, bufferSize, region, frame, plane, storageChannelPair.Channel, borderHandling, metricFactory ?? m_metricFactory);
            }
        }

        public void ReadChannel(Rectangle region, Array buffer, int index, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            VoxelStorageChannelPair storageChannelPair;
            if (m_allStorages.TryGetValue(channel, out storageChannelPair))
            {
                region = ApplyOffset(storageChannelPair, region, ref frame, ref plane);
                storageChannelPair.Storage.ReadChannel(region, buffer, index, frame, plane, storageChannelPair.Channel, borderHandling, metricFactory ?? m_metricFactory);
            }
        }

        public void ReadZoomedChannel(Rectangle zoomedScopeBounds, IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling,
            IReaderWriterMetricFactory metricFactory)
        {
            VoxelStorageChannelPair storageChannelPair;
            if (m_allStorages.TryGetValue(channel, out storageChannelPair))
            {
                // The zoomed overload removes the zoomed bounds' origin from the region and
                // applies only the frame and plane offsets, not the X/Y offsets.
                ApplyOffset(storageChannelPair, ref zoomedScopeBounds, ref region, ref frame, ref plane);
                storageChannelPair.Storage.ReadZoomedChannel(zoomedScopeBounds, dataBuffer, bufferSize, region, frame, plane, storageChannelPair.Channel, borderHandling,
                    metricFactory ?? m_metricFactory);
            }
        }

        public void ReadZoomedChannel(Rectangle zoomedScopeBounds, Rectangle region, Array buffer, int index, int frame, int plane, ChannelIdentifier channel, BorderHandlingMode borderHandling,
            IReaderWriterMetricFactory metricFactory)
        {
            VoxelStorageChannelPair storageChannelPair;
            if (m_allStorages.TryGetValue(channel, out storageChannelPair))
            {
                ApplyOffset(storageChannelPair, ref zoomedScopeBounds, ref region, ref frame, ref plane);
                storageChannelPair.Storage.ReadZoomedChannel(zoomedScopeBounds, region, buffer, index, frame, plane, storageChannelPair.Channel, borderHandling, metricFactory ?? m_metricFactory);
            }
        }

        /// <summary>
        /// This storage is read only, so WriteChannelData only throws an exception.
        /// </summary>
        public void WriteChannelData(IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This storage is read only, so WriteChannelData only throws an exception.
        /// </summary>
        public void WriteChannelData(Array buffer, int index, Rectangle region, int frame, int plane, ChannelIdentifier channel, IReaderWriterMetricFactory metricFactory)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null for a channel this storage does not hold.
        /// </summary>
        public ChannelSettings GetChannelSettings(ChannelIdentifier channel)
        {
            VoxelStorageChannelPair storageChannelPair;
            if (m_allStorages.TryGetValue(channel, out storageChannelPair))
                return storageChannelPair.Storage.GetChannelSettings(storageChannelPair.Channel);
            return null;
        }

        public void SetChannelSettings(ChannelIdentifier channelIdentifier, ChannelSettings settings)
        {
            throw new NotSupportedException();
        }

        public bool HasEquidistantFrames
        {
            get { return m_primaryStorage.HasEquidistantFrames; }
        }

        public TimeSpan FrameInterval
        {
            get { return m_primaryStorage.FrameInterval; }
        }

        public void SetEquidistantFrameTime(DateTime firstFrame, TimeSpan interval)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Frame time is taken from the first pair, with its frame offset added, so frame 0 here
        /// can map to frame OffsetT of the source.
        /// </summary>
        public TimeSpan GetFrameTime(int frame)
        {
            int plane = 0;
            // Relies on at least one pair; Initialize throws when the dictionary is empty.
            var storageChannelPair = m_allStorages.First().Value;
            ApplyOffset(storageChannelPair, ref frame, ref plane);
            return storageChannelPair.Storage.GetFrameTime(frame);
        }

        public void SetFrameTime(int frame, TimeSpan dateTime)
        {
            throw new NotSupportedException();
        }

        #endregion Input

        /// <summary>
        /// Builds the channel map, sets the extent and primary storage, then validates every source
        /// and stores its offsets; it must run before any other member is used.
        /// </summary>
        protected void Initialize(InputPort inputPort, ChannelIdentifier[] allChannels, bool removeOffset, Func<ChannelIdentifier, VoxelStorageChannelPair> findSource)
        {
            // An input port without an extent has not been configured yet, so there is nothing to
            // derive bounds from.
            if (inputPort.Extent == null)
                throw new ArgumentException("Input is not yet configured.");

            // Duplicate channels are collapsed to one entry here, although the extent below keeps
            // the list as passed.
            m_allStorages = allChannels.Distinct().ToDictionary(ch => ch, findSource);

            // A null from findSource means that channel's source is not available, so construction
            // fails.
            if (m_allStorages.Values.Any(storage => storage == null))
                throw new ArgumentException("Not all necessary input operations have been executed.");

            m_inputPort = inputPort;
            m_metricFactory = m_inputPort.Owner.Adapter.Metric;

            // The port's extent is cloned so that changing channels or removing the offset does
            // not alter the port's own extent.
            Extent = inputPort.Extent.Clone();
            Extent.Channels = allChannels;
            if (removeOffset)
                Extent.RemoveOffset();

            // Takes whichever pair the dictionary enumerates first.
            m_primaryStorage = m_allStorages.Values.First().Storage;

            // Every source must derive from the same original cropped bounds as this extent, and
            // its cropped bounds must have the same size as this extent's.
            Bounds4D originalBounds = Extent.Original.CroppedBounds;
            Bounds4D newBounds = Extent.CroppedBounds;
            foreach (var value in m_allStorages.Values)
            {
                Bounds4D croppedBounds = value.Storage.Extent.Original.CroppedBounds;
                Bounds4D croppedBoundsStor = value.Storage.Extent.CroppedBounds;
                if (originalBounds != croppedBounds)
                    throw new ArgumentException("All storages must come from the same original ROI");
                if (!Bounds4D.EqualSize(newBounds, croppedBoundsStor))
                    throw new ArgumentException("All storages must have identical size");

                // Offset is the source's cropped start minus this extent's cropped start on each
                // axis; for example a source starting at X 10 and this extent at X 0 gives OffsetX
                // 10, so a read of region X 0 becomes X 10 in the source.
                value.SetOffsets(croppedBoundsStor.X1 - newBounds.X1, croppedBoundsStor.Y1 - newBounds.Y1, croppedBoundsStor.Z1 - newBounds.Z1, croppedBoundsStor.T1 - newBounds.T1);
            }
        }

        #region "Offset"

        /// <summary>
        /// Shifts only frame (t) and plane (z), for calls that carry no region.
        /// </summary>
        private void ApplyOffset(VoxelStorageChannelPair voxelStorage, ref int t, ref int z)
        {
            if (voxelStorage.HasOffset)
            {
                t += voxelStorage.OffsetT;
                z += voxelStorage.OffsetZ;
            }
        }

        /// <summary>
        /// Rectangle is a struct, so the shifted region has to be returned; the caller's copy is
        /// not changed.
        /// </summary>
        private Rectangle ApplyOffset(VoxelStorageChannelPair voxelStorage, Rectangle region, ref int t, ref int z)
        {
            if (voxelStorage.HasOffset)
            {
                region.Offset(voxelStorage.OffsetX, voxelStorage.OffsetY);
                t += voxelStorage.OffsetT;
                z += voxelStorage.OffsetZ;
            }
            return region;
        }

        private Rectangle ApplyOffset(VoxelStorageChannelPair voxelStorage, ref Rectangle zoomedScopeBounds, ref Rectangle region, ref int t, ref int z)
        {
            // we have to remove the offset here: if there is an input & the input gets cropped to the ROI both bounds are the same -> bounds change -> no offset
            // we use this only for selection operation until we found a better solution for the bounds issue...
            if (zoomedScopeBounds.X != 0 || zoomedScopeBounds.Y != 0)
            {
                // For example zoomed bounds at (5, 7) and a region at (20, 30) become bounds at
                // (0, 0) and a region at (15, 23).
                region.Offset(-zoomedScopeBounds.X, -zoomedScopeBounds.Y);
                zoomedScopeBounds.X = 0;
                zoomedScopeBounds.Y = 0;
            }
            if (voxelStorage.HasOffset)
            {
                t += voxelStorage.OffsetT;
                z += voxelStorage.OffsetZ;
            }

            return region;
        }

        #endregion "Offset"

        #region IInternalVoxelStorage

        /// <summary>
        /// True unless some source implementing IInternalVoxelStorage denies extended access;
        /// sources that do not implement the interface are ignored, and no sources gives true.
        /// </summary>
        bool IInternalVoxelStorage.AllowsAccessToExtendedBounds
        {
            get { return !m_allStorages.Values.Select(storage => storage.Storage).OfType<IInternalVoxelStorage>().Any(storage => !storage.AllowsAccessToExtendedBounds); }
        }

        /// <summary>
        /// Asks the source for its extended bounds and subtracts the pair's offsets, mapping them
        /// back into this extent's coordinates, the reverse of what reads do.
        /// </summary>
        Bounds4D IInternalVoxelStorage.GetExtendedBounds(ChannelIdentifier channel)
        {
            VoxelStorageChannelPair storageChannelPair;
            if (m_allStorages.TryGetValue(channel, out storageChannelPair))
            {
                var storage = storageChannelPair.Storage as IInternalVoxelStorage;
                if (storage != null)
                {
                    Bounds4D bounds = storage.GetExtendedBounds(storageChannelPair.Channel);

                    if (storageChannelPair.HasOffset)
                    {
                        bounds.X1 -= storageChannelPair.OffsetX;
                        bounds.X2 -= storageChannelPair.OffsetX;
                        bounds.Y1 -= storageChannelPair.OffsetY;
                        bounds.Y2 -= storageChannelPair.OffsetY;
                        bounds.Z1 -= storageChannelPair.OffsetZ;
                        bounds.Z2 -= storageChannelPair.OffsetZ;
                        bounds.T1 -= storageChannelPair.OffsetT;
                        bounds.T2 -= storageChannelPair.OffsetT;
                    }

                    return bounds;
                }
            }

            // Used when the channel is unknown or its source does not implement
            // IInternalVoxelStorage.
            return Extent.CroppedBounds;
        }

        void IInternalVoxelStorage.ReadExtendedChannel(Rectangle scaledExtendedBounds, IntPtr dataBuffer, long bufferSize, Rectangle region, int t, int z, ChannelIdentifier channel,
            BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            VoxelStorageChannelPair storageChannelPair;
            if (m_allStorages.TryGetValue(channel, out storageChannelPair))
            {
                // Unlike the zoomed reads, this path applies the full offset, including X and Y,
                // to the region.
                region = ApplyOffset(storageChannelPair, region, ref t, ref z);
                var storage = storageChannelPair.Storage as IInternalVoxelStorage;
                // A source without extended-read support is read with a zoomed read, passing the
                // scaled extended bounds as the zoomed scope bounds.
                if (storage != null)
                    storage.ReadExtendedChannel(scaledExtendedBounds, dataBuffer, bufferSize, region, t, z, storageChannelPair.Channel, borderHandling, metricFactory ?? m_metricFactory);
                else
                    storageChannelPair.Storage.ReadZoomedChannel(scaledExtendedBounds, dataBuffer, bufferSize, region, t, z, storageChannelPair.Channel, borderHandling, metricFactory ?? m_metricFactory);
            }
        }

        #endregion IInternalVoxelStorage
    }
}
