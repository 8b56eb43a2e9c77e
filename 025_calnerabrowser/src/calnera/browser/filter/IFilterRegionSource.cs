using System;
using System.Drawing;
using calnera.ImageAbstraction;
using imagecore.interop;

namespace calnera.browser.filter
{
    /// <summary>
    /// Where a filter region reads its pixels from and writes them to: a scope of a document or
    /// another store (for example a voxel storage). Channel c is the channel the filter names.
    /// </summary>
    public interface IFilterRegionSource
    {
        Rectangle BoundingRectangle { get; }

        PixelType PixelType { get; }

        PixelSize PixelSize { get; }

        int SizeZ { get; }

        IntensityRange GetIntensityRange(int c);

        /// <summary>Reads the region of plane z, frame t, channel c (scaled to scaledBounds) into data.</summary>
        void Read(Rectangle scaledBounds, Rectangle region, IntPtr data, long bufferSize, int t, int z, int c);

        /// <summary>Tells the source that the region of plane z, frame t was written.</summary>
        void RegionModified(Rectangle region, int t, int z);

        void Write(IntPtr data, long bufferSize, Rectangle region, int t, int z, int c);
    }
}
