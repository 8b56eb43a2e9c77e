/*
 * Reads one channel of one T/Z plane from a CZI image accessor into a caller buffer, with optional
 * downscaling: region is given in the scaled space described by scaledBounds. Read pins a typed
 * span and forwards to Read64. Read64 zeroes the buffer, maps the region to unscaled document
 * bounds, and copies it in horizontal strips so that no single copy exceeds MaxReadSizeBytes. The
 * sub-accessor used for the copy is handed to the shared sub-block cache afterwards, even when the
 * copy throws.
 */
using System;
using System.Drawing;
using System.Windows;
using Zenlelio.Micro.Imaging;

namespace calnera.ImageAbstraction.Czi;

internal partial class CziPixelReader2D : IPixelReader2D, IPixelAccessor, IPixelReaderRGB
{
    private readonly Zenlelio.Micro.Imaging.ImageAccessor m_accessor;
    private readonly ISubBlockCache cache;
    private readonly bool useChannelSpecificPixelType;

    /// <summary>
    /// Upper bound on the bytes in one copy call. A single row wider than this is rejected, and the
    /// strip height is this value divided by one row's byte length.
    /// </summary>
    internal int MaxReadSizeBytes { get; set; } = int.MaxValue;

    public CziPixelReader2D(Zenlelio.Micro.Imaging.ImageAccessor accessor, ISubBlockCache cache, bool useChannelSpecificPixelType)
    {
        m_accessor = accessor;
        this.cache = cache;
        this.useChannelSpecificPixelType = useChannelSpecificPixelType;
        Bounds = CziConvert.ConvertBounds(accessor.Bounds);
        // The reported pixel type is always converted with extended support enabled.
        PixelType = CziConvert.ConvertPixelType(accessor.PixelType, true);
    }

    public PixelBounds Bounds { get; }

    public PixelType PixelType { get; }

    /// <summary>
    /// The byte size passed on is the span length times the element size; for example, a
    /// Span&lt;ushort&gt; of 100 elements gives 200 bytes.
    /// </summary>
    public unsafe bool Read<T>(Rectangle scaledBounds, Rectangle region, Span<T> data, int t, int z, int c, Interpolation interpolation)
             where T : unmanaged
    {
        fixed (T* buffer = &data.GetPinnableReference())
        {
            return Read64(scaledBounds, region, (nint)buffer, data.Length * sizeof(T), t, z, c, interpolation);
        }
    }

    public unsafe bool Read64(Rectangle scaledBounds, Rectangle region, nint data, long dataSize, int t, int z, int c, Interpolation interpolation)
    {
        var rect = scaledBounds;

        var subsetBounds = GetUnscaledSubregionBounds(scaledBounds: rect, region: region, t: t, z: z);
        subsetBounds.StartC = c;
        subsetBounds.SizeC = 1;

        // With channel-specific types, bytes per pixel come from channel c, so row sizes can
        // differ between channels.
        var pixelType = m_accessor.GetChannelPixelType(c, this.useChannelSpecificPixelType);
        var bytesPerPixel = Zenlelio.Micro.Imaging.PixelHelper.GetBytesPerPixel(pixelType);
        // Example: a 1000-pixel-wide region of a 2-byte type gives a pixelLength of 2000.
        var pixelLength = ((long)region.Width * (long)bytesPerPixel);

        if (pixelLength > MaxReadSizeBytes)
        {
            throw new ArgumentException("Data cannot be read. Region width is too large.", nameof(region));
        }

        // The buffer must hold at least region.Width by region.Height pixels; larger buffers are
        // accepted.
        if (pixelLength * region.Height > dataSize)
        {
            throw new ArgumentException("dataSize too small", nameof(dataSize));
        }

        // The whole buffer is cleared first, so pixels the copy does not reach read as zero. A
        // dataSize that does not fit in uint makes the checked cast throw OverflowException.
        System.Runtime.CompilerServices.Unsafe.InitBlockUnaligned((void*)data, 0, checked((uint)dataSize));

        using var accessor = m_accessor.CreateAccessor(subsetBounds);
        try
        {
            bool result = true;
            // Example: with MaxReadSizeBytes 1,000,000 and a pixelLength of 2000, each strip holds
            // 500 rows; with the default int.MaxValue, the region is usually one strip.
            var maxRows = MaxReadSizeBytes / (int)pixelLength;
            var rowBuffer = data;
            SubsetBounds rowSubsetBounds = subsetBounds.Clone();
            // Ratio of the scaled height to the unscaled height; strip rows are divided by it to
            // find source rows.
            double scalingFactor = (double)scaledBounds.Height / (double)m_accessor.Bounds.SizeY;

            for (int row = 0; row < region.Height; row += maxRows)
            {
                var height = Math.Min(region.Height - row, maxRows);
                var rowRegion = new Int32Rect(0, 0, region.Width, height);
                var rowLength = (rowRegion.Width * rowRegion.Height * bytesPerPixel);

                // Example: with scalingFactor 0.5, output rows 0 to 500 map to source rows StartY
                // to StartY+1000. Both ends are rounded with the same formula, so one strip's end
                // equals the next strip's start.
                var jStart = subsetBounds.StartY + (row / scalingFactor);
                var jEnd = subsetBounds.StartY + ((row + height) / scalingFactor);
                rowSubsetBounds.StartY = (int)Math.Round(jStart);
                rowSubsetBounds.SizeY = (int)Math.Round(jEnd) - rowSubsetBounds.StartY;

                // The result stays true only if every strip copy succeeds. Each strip is written
                // just after the previous one in the buffer.
                result &= accessor.CopyPixelsToBuffer(
                    rowSubsetBounds,
                    Int32Rect.Empty,
                    rowBuffer,
                    (int)rowLength,
                    region.Width * bytesPerPixel,
                    pixelType,
                    rowRegion,
                    Int32Rect.Empty,
                    null,
                    default);

                rowBuffer += rowLength;
            }

            return result;
        }
        finally
        {
            // Runs even when a copy throws, giving the sub-accessor to the cache.
            cache.Add(accessor);
        }
    }

    private SubsetBounds GetUnscaledSubregionBounds(Rectangle scaledBounds, Rectangle region, int t, int z)
    {
        return m_accessor.Bounds.GetUnscaledSubregionBounds(scaledBounds, region, t, z);
    }
}
