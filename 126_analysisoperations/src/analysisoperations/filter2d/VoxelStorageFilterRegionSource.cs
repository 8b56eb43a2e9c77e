/*
 * Adapts a voxel storage to the filter framework's region source interface, so a filter can read
 * and write channel planes. The channel index c that the filter passes is a position in the
 * channels array given at construction. It is translated here to a ChannelIdentifier before each
 * storage call, while t and z select the frame and plane.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.browser.filter;
using imagecore.interop;
using System.Drawing;

namespace analysisoperations.filter2d
{
    public class VoxelStorageFilterRegionSource : IFilterRegionSource
    {
        private readonly VoxelStorage m_voxelStorage;
        private readonly ChannelIdentifier[] m_channels;
        /// <summary>
        /// Bounds reported to the filter; by default these are the storage's cropped 2D bounds.
        /// </summary>
        private readonly Rectangle m_bounds;

        public VoxelStorageFilterRegionSource(VoxelStorage voxelStorage, ChannelIdentifier[] channels)
        {
            m_voxelStorage = voxelStorage;
            m_channels = channels;
            m_bounds = m_voxelStorage.Extent.CroppedBounds.Bounds2D;
        }

        public VoxelStorageFilterRegionSource(VoxelStorage voxelStorage, ChannelIdentifier[] channels, Rectangle bounds)
        {
            m_voxelStorage = voxelStorage;
            m_channels = channels;
            m_bounds = bounds;
        }

        public Rectangle BoundingRectangle
        {
            get { return m_bounds; }
        }

        public PixelType PixelType
        {
            get { return m_voxelStorage.GetPixelType(); }
        }

        public PixelSize PixelSize
        {
            get { return m_voxelStorage.GetPixelSize(); }
        }

        public int SizeZ
        {
            get { return m_voxelStorage.Extent.CroppedBounds.SizeZ; }
        }

        public IntensityRange GetIntensityRange(int c)
        {
            var settings = m_voxelStorage.GetChannelSettings(m_channels[c]);
            return new IntensityRange() { RangeMin = settings.RangeMin, RangeMax = settings.RangeMax };
        }

        /// <summary>
        /// Reads a possibly scaled region into the unmanaged buffer; pixels outside the storage
        /// take the value of the nearest edge pixel.
        /// </summary>
        public void Read(Rectangle scaledBounds, Rectangle region, nint data, long bufferSize, int t, int z, int c)
        {
            m_voxelStorage.ReadZoomedChannel(scaledBounds, data, bufferSize, region,
                t, z, m_channels[c],
                BorderHandlingMode.Nearest,
                null);
        }

        /// <summary>
        /// Nothing is done here; writes already go straight to the storage.
        /// </summary>
        public void RegionModified(Rectangle region, int t, int z)
        {
            // ignore this event.
        }

        public void Write(nint data, long bufferSize, Rectangle region, int t, int z, int c)
        {
            m_voxelStorage.WriteChannelData(data, bufferSize, region, t, z, m_channels[c], null);
        }
    };
}
