/*
 * Shared base for pixel types that hold a single value per pixel. It fixes the component shape as
 * one component that is not complex, compound or RGB, while subclasses supply the type, size and
 * range. It is generic over the raw element type and its wrapper pixel struct, and the array
 * methods accept arrays of either type, handing a slice to a pixel reader or writer.
 */
using System;
using System.Drawing;

namespace calnera.ImageAbstraction;

public abstract class BasicPixelTypeInformation<TBasicPixel, TPixel> : IPixelTypeInformation
    where TBasicPixel : unmanaged
    where TPixel : unmanaged, IPixel<TPixel>
{
    public abstract PixelType ComponentType { get; }
    public int ComponentCount => 1;
    public bool IsComplex => false;
    public bool IsCompound => false;
    public bool IsRGB => false;
    public abstract bool IsFloatingPoint { get; }


    public abstract string Name { get; }

    public abstract PixelType PixelType { get; }
    public abstract int SizeInBytes { get; }
    public abstract double MinValue { get; }
    public abstract double MaxValueRestricted { get; }
    public abstract double MaxValue { get; }
    public Type NativePixelStructType => typeof(TPixel);


    public Array CreateArray(long length) => new TBasicPixel[length];


    /// <summary>
    /// Checks for the raw element array first, then for the wrapper array, and passes the tail from
    /// dataIndex to the end; any other array type returns false without calling the reader.
    /// </summary>
    public bool ReadArray(IPixelReader2D reader, Rectangle scaledBounds, Rectangle region, Array data, int dataIndex, int t, int z, int c, Interpolation interpolation = Interpolation.Nearest)
    {
        if (data is TBasicPixel[] columnLayerData)
            return reader.Read<TBasicPixel>(scaledBounds, region, columnLayerData.AsSpan(dataIndex, columnLayerData.Length - dataIndex), t, z, c, interpolation);

        if (data is TPixel[] pixels)
            return reader.Read(scaledBounds, region, pixels.AsSpan(dataIndex, pixels.Length - dataIndex), t, z, c, interpolation);

        return false;
    }

    /// <summary>
    /// Uses the same dispatch as ReadArray; the writer gets everything from dataIndex onward.
    /// </summary>
    public bool WriteArray(IPixelWriter2D writer, Rectangle region, Array data, int dataIndex, int t, int z, int c)
    {
        if (data is TBasicPixel[] columnLayerData)
            return writer.Write<TBasicPixel>(region, columnLayerData.AsSpan(dataIndex, columnLayerData.Length - dataIndex), t, z, c);

        if (data is TPixel[] pixels)
            return writer.Write(region, pixels.AsSpan(dataIndex, pixels.Length - dataIndex), t, z, c);

        return false;
    }
}
