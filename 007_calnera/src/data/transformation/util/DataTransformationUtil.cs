/*
 * Holds two utilities. ComponentWriter copies one component of every pixel between interleaved
 * native image buffers and converts it to the target pixel type. FileSizeUnit defines a file-size
 * measure whose units grow by powers of 1024.
 */
using System;
using calnera.ImageAbstraction;
using calnera.units;
using calnera.units.dimensions;

namespace calnera.data.transformation.util;

partial interface IComponentWriter
{
}

public class ComponentWriter<TSource, TTarget> : IComponentWriter
    where TSource : unmanaged, IPixel<TSource>
    where TTarget : unmanaged, IPixel<TTarget>
{
    /// <summary>
    /// The number of elements per pixel in the source buffer; element i * count + k is component k
    /// of pixel i.
    /// </summary>
    private readonly int sourceComponentCount;
    private readonly int targetComponentCount;

    public ComponentWriter(int sourceComponentCount, int targetComponentCount)
    {
        this.sourceComponentCount = sourceComponentCount;
        this.targetComponentCount = targetComponentCount;        
    }

    /// <summary>
    /// Writes the given component of every source pixel into the given component of the target
    /// pixel at the same place, converting the value to the target's component type.
    /// </summary>
    public void WriteComponent(NativeImageBuffer sourceBuffer, int sourceComponentIndex, NativeImageBuffer targetBuffer, int targetComponentIndex)
    {
        // Only pixels that exist in both buffers are written.
        int pixels = (int)Math.Min(sourceBuffer.PixelCount, targetBuffer.PixelCount);
        Span<TSource> source = sourceBuffer.AsSpan<TSource>(pixels * sourceComponentCount);
        Span<TTarget> target = targetBuffer.AsSpan<TTarget>(pixels * targetComponentCount);
        for (int i = 0; i < pixels; i++)
        {
            // Each value passes through a double via AverageGrayValue. With 3 source and 4 target
            // components, a source index of 1 and a target index of 2, pixel 5 reads source[16]
            // and writes target[22].
            target[i * targetComponentCount + targetComponentIndex] = PixelOperators<TTarget>.FromDouble(source[i * sourceComponentCount + sourceComponentIndex].AverageGrayValue);
        }
    }
}

internal class FileSizeUnit
{
    private static MeasureInfo CreateFileSize()
    {
        // Each unit is 1024 times the one before it, from 1 for a byte up to 1024^8.
        UnitItem[] allUnits = [
            new UnitItem("Byte", "B", Math.Pow(1024.0, 0)),
            new UnitItem("Kilobyte", "KB", Math.Pow(1024.0, 1)),
            new UnitItem("Megabyte", "MB", Math.Pow(1024.0, 2)),
            new UnitItem("Gigabyte", "GB", Math.Pow(1024.0, 3)),
            new UnitItem("Terrabyte", "TB", Math.Pow(1024.0, 4)),
            new UnitItem("Petabyte", "PB", Math.Pow(1024.0, 5)),
            new UnitItem("Etabyte", "EB", Math.Pow(1024.0, 6)),
            new UnitItem("Zetabyte", "ZB", Math.Pow(1024.0, 7)),
            new UnitItem("Yottabyte", "YB", Math.Pow(1024.0, 8))];
        return new MeasureInfo("FileSize", allUnits, 0, 0, KnownBaseDimensions.Dimensionless)
        {
            NumberFormatString = "0.###",
        };
    }

    /// <summary>
    /// Created once during type initialization and reused by every reader.
    /// </summary>
    public static MeasureInfo FileSizeMeasureInfo = CreateFileSize();
}
