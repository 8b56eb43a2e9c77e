/*
 * Stands in for an invalid or unrecognised pixel type, reporting zero components, zero size and
 * the Invalid pixel type. It never reads or writes: both array operations return false without
 * touching the reader, the writer or the data. CreateArray returns the shared empty byte array
 * whatever length is asked for.
 */
using System;
using System.Drawing;

namespace calnera.ImageAbstraction
{
    internal class UnknownInformation : IPixelTypeInformation
    {
        public bool IsFloatingPoint => false;
        public bool IsCompound => false;
        public bool IsRGB => false;
        public bool IsComplex => false;
        public int ComponentCount => 0;
        public string Name => "Unknown";
        public int SizeInBytes => 0;
        public PixelType ComponentType => PixelType.Invalid;
        public PixelType PixelType => PixelType.Invalid;
        public Type NativePixelStructType => typeof(UInt8Pixel);
        public double MinValue => 0.0;
        public double MaxValueRestricted => 1;
        public double MaxValue => 1;

        public Array CreateArray(long length) => Array.Empty<byte>();
        public bool ReadArray(IPixelReader2D reader, Rectangle scaledBounds, Rectangle region, Array data, int dataIndex, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest) => false;
        public bool WriteArray(IPixelWriter2D writer, Rectangle region, Array data, int dataIndex, int t, int z, int c) => false;
    }
}
