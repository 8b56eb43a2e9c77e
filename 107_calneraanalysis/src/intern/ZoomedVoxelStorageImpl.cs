using calnera.analysis.core;
using calnera.analysis.runner;
using System;
using System.Drawing;

namespace calnera.analysis.intern
{
    /// <summary>
    /// This implementation of a delegating voxel storage implements zooming and offsets in x,y,z,and t.
    /// </summary>
    internal class ZoomedVoxelStorageImpl : DelegateVoxelStorage, ZoomedVoxelStorage, IInternalVoxelStorage
    {

        /// <summary>
        /// The extent of the zoomed voxel storage.
        /// </summary>
        protected Extent m_zoomedExtent;

        /// <summary>
        /// Indicates whether its nessecary to zoom or offset in xy or not.
        /// </summary>
        protected bool m_zoomOrOffsetInXY;

        /// <summary>
        /// Indicates whether its nessecary to zoom or offset in z or not.
        /// </summary>
        protected bool m_zoomOrOffsetInZ;

        /// <summary>
        /// Indicates whether its nessecary to offset in t or not.
        /// </summary>
        protected bool m_offsetInT;

        /// <summary>
        /// Indicates the storage output pixel bounds, if it differes from the input bounds.
        /// </summary>
        protected Rectangle m_zoomedStorageBounds;

        /// <summary>
        /// Indicates the plane zoom factor.
        /// </summary>
        protected double m_zoomZ;

        /// <summary>
        /// Creates a new instance which maps zoomed coodinates to the base storage coordinates.
        /// </summary>
        /// <param name="baseStorage">the based storage</param>
        /// <param name="zoomedExtent">the zoomed extent</param>
        internal ZoomedVoxelStorageImpl(VoxelStorage baseStorage, Extent zoomedExtent)
        {
            m_voxelStorage = baseStorage;
            m_zoomedExtent = zoomedExtent;

            // XY needs the zoomed path when either the size or the crop origin differs; otherwise
            // reads pass straight through to the base.
            m_zoomOrOffsetInXY = baseStorage.Extent.CompleteBounds.SizeX != zoomedExtent.CompleteBounds.SizeX
                                 || baseStorage.Extent.CompleteBounds.SizeY != zoomedExtent.CompleteBounds.SizeY
                                 || baseStorage.Extent.CroppedBounds.X1 != zoomedExtent.CroppedBounds.X1
                                 || baseStorage.Extent.CroppedBounds.Y1 != zoomedExtent.CroppedBounds.Y1;

            m_zoomOrOffsetInZ = baseStorage.Extent.CompleteBounds.SizeZ != zoomedExtent.CompleteBounds.SizeZ
                                || baseStorage.Extent.CroppedBounds.Z1 != zoomedExtent.CroppedBounds.Z1;

            m_offsetInT = baseStorage.Extent.CroppedBounds.T1 != zoomedExtent.CroppedBounds.T1;

            if (m_zoomOrOffsetInXY)
            {
                m_zoomedStorageBounds = m_zoomedExtent.CroppedBounds.Bounds2D;
            }

            if (m_zoomOrOffsetInZ)
            {
                // Base planes per zoomed plane, for example 20 base planes over 10 zoomed planes
                // gives 2.0.
                m_zoomZ = (double)m_voxelStorage.Extent.CompleteBounds.SizeZ / m_zoomedExtent.CompleteBounds.SizeZ;
            }
        }

        public override Extent Extent
        {
            get
            {
                return m_zoomedExtent;
            }
        }

        public Bounds4D? MaxUsableBounds { get; set; }

        /// <summary>
        /// Gets the base voxel storage
        /// </summary>
        public VoxelStorage BaseVoxelStorage
        {
            get { return m_voxelStorage; }
        }

        // Documentation in interface
        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        public override calnera.ImageAbstraction.PixelSize GetPixelSize()
        {
            return m_zoomedExtent.PixelSize;
        }

        /// <summary>
        /// Maps a zoomed plane into the (possibly z-offseted) input plane of the wrapped voxel storage.
        /// </summary>
        /// <param name="plane">the zoomed plane</param>
        /// <returns>the mapped unzoomed input plane</returns>
        private int ZoomZ(int plane)
        {
            // The result is truncated, not rounded: with a factor of 2.0 and both Z1 at 0, zoomed
            // plane 3 reads base plane 6.
            return (int)((plane - m_zoomedExtent.CroppedBounds.Z1) * m_zoomZ + m_voxelStorage.Extent.CroppedBounds.Z1);
        }

        /// <summary>
        /// Maps a frame into the (possibly t-offseted) input frame of the wrapped voxel storage.
        /// </summary>
        /// <param name="frame">zoomed frame</param>
        /// <returns>unzoomed input frame</returns>
        private int OffsetT(int frame)
        {
            // Only T is shifted, never scaled: zoomed T1 of 5 and base T1 of 0 map frame 7 to
            // frame 6 minus... frame 7 to frame 2.
            return frame - m_zoomedExtent.CroppedBounds.T1 + m_voxelStorage.Extent.CroppedBounds.T1;
        }

        public override void ReadChannel(IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, calnera.analysis.core.ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            if (m_zoomOrOffsetInZ)
            {
                plane = ZoomZ(plane);
            }

            if (m_offsetInT)
            {
                frame = OffsetT(frame);
            }

            if (m_zoomOrOffsetInXY)
            {
                // The base storage scales XY from the zoomed cropped bounds taken in the
                // constructor.
                m_voxelStorage.ReadZoomedChannel(m_zoomedStorageBounds, dataBuffer, bufferSize, region, frame, plane, channel, borderHandling, metricFactory);
            }
            else
            {
                m_voxelStorage.ReadChannel(dataBuffer, bufferSize, region, frame, plane, channel, borderHandling, metricFactory);
            }
        }

        public override void ReadChannel(Rectangle region, Array buffer, int index, int frame, int plane, calnera.analysis.core.ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            if (m_zoomOrOffsetInZ)
            {
                plane = ZoomZ(plane);
            }

            if (m_offsetInT)
            {
                frame = OffsetT(frame);
            }

            if (m_zoomOrOffsetInXY)
            {
                m_voxelStorage.ReadZoomedChannel(m_zoomedStorageBounds, region, buffer, index, frame, plane, channel, borderHandling, metricFactory);
            }
            else
            {
                m_voxelStorage.ReadChannel(region, buffer, index, frame, plane, channel, borderHandling, metricFactory);
            }
        }

        /// <summary>
        /// The caller supplies the zoomed bounds, so only Z and T are remapped here.
        /// </summary>
        public override void ReadZoomedChannel(Rectangle zoomedScopeBounds, IntPtr dataBuffer, long bufferSize, Rectangle region, int frame, int plane, calnera.analysis.core.ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            if (m_zoomOrOffsetInZ)
            {
                plane = ZoomZ(plane);
            }

            if (m_offsetInT)
            {
                frame = OffsetT(frame);
            }

            m_voxelStorage.ReadZoomedChannel(zoomedScopeBounds, dataBuffer, bufferSize, region, frame, plane, channel, borderHandling, metricFactory);
        }

        public override void ReadZoomedChannel(Rectangle zoomedScopeBounds, Rectangle region, Array buffer, int index, int frame, int plane, calnera.analysis.core.ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            if (m_zoomOrOffsetInZ)
            {
                plane = ZoomZ(plane);
            }

            if (m_offsetInT)
            {
                frame = OffsetT(frame);
            }

            m_voxelStorage.ReadZoomedChannel(zoomedScopeBounds, region, buffer, index, frame, plane, channel, borderHandling, metricFactory);
        }

        bool IInternalVoxelStorage.AllowsAccessToExtendedBounds
        {
            get
            {
                // Setting MaxUsableBounds turns extended access on, whatever the base storage
                // allows.
                if(MaxUsableBounds.HasValue)
                {
                    return true;
                }

                return (BaseVoxelStorage is IInternalVoxelStorage iinneral) && iinneral.AllowsAccessToExtendedBounds;
            }
        }

        Bounds4D IInternalVoxelStorage.GetExtendedBounds(ChannelIdentifier channel)
        {
            // if max bounds are set they will take precedence
            if(MaxUsableBounds.HasValue)
            {
                return MaxUsableBounds.Value;
            }

            // The full complete bounds are reported only when the base storage's extended bounds
            // reach beyond its own cropped bounds.
            if(BaseVoxelStorage is IInternalVoxelStorage internalStorage &&
                internalStorage.GetExtendedBounds(channel) != internalStorage.Extent.CroppedBounds)
            {
                return Extent.CompleteBounds;
            }

            return Extent.CroppedBounds;
        }

        void IInternalVoxelStorage.ReadExtendedChannel(Rectangle scaledExtendedBounds, IntPtr dataBuffer, long bufferSize, Rectangle region, int t, int z, ChannelIdentifier channel, BorderHandlingMode borderHandling, IReaderWriterMetricFactory metricFactory)
        {
            if (m_zoomOrOffsetInZ)
            {
                z = ZoomZ(z);
            }

            if (m_offsetInT)
            {
                t = OffsetT(t);
            }

            // in case of reading from the image set, that support extended access forward the read call
            if (BaseVoxelStorage is IInternalVoxelStorage internalStorage)
            {
                internalStorage.ReadExtendedChannel(scaledExtendedBounds, dataBuffer, bufferSize, region, t, z, channel, borderHandling, metricFactory);
            }
            else
            {
                BaseVoxelStorage.ReadZoomedChannel(scaledExtendedBounds, dataBuffer, bufferSize, region, t, z, channel, borderHandling, metricFactory);
            }
        }
    }
}
