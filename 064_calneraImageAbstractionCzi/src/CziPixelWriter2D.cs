/*
 * Writes one channel of one T/Z plane from a caller buffer into a CZI image, first creating
 * sub-blocks wherever the target lies outside the area covered by existing sub-blocks. Write pins
 * a typed span, checks it holds enough bytes, and forwards to Write64. Write64 checks the byte
 * count against the channel pixel type and grows coverage through EnsureSubBlockCoverage. It then
 * copies in horizontal strips bounded by MaxWriteSizeBytes and marks the container's document
 * modified. The accessor is fetched from the CziImage5D on each use rather than stored, and the
 * sub-accessor used for the copy goes to the shared cache afterwards.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Utilities;

namespace calnera.ImageAbstraction.Czi;

internal partial class CziPixelWriter2D : IPixelWriter2D, IPixelAccessor
{
    private CziImage5D bp;
    private readonly ISubBlockCache cache;

    public CziPixelWriter2D(CziImage5D image, ISubBlockCache cache)
    {
        bp = image;
        this.cache = cache;
        MaxWriteSizeBytes = int.MaxValue;
    }

    /// <summary>
    /// Recomputed from the current accessor on every access.
    /// </summary>
    public PixelBounds Bounds => CziConvert.ConvertBounds(Accessor.Bounds);

    public PixelType PixelType => CziConvert.ConvertPixelType(Accessor.PixelType, bp.ExtendedPixelTypeSupport);

    /// <summary>
    /// Byte limit for one copy call; the default is int.MaxValue, and it can be changed only at
    /// construction.
    /// </summary>
    internal int MaxWriteSizeBytes { get; init; }

    private Zenlelio.Micro.Imaging.ImageAccessor Accessor => bp.Accessor;

    public unsafe bool Write<T>(Rectangle region, Span<T> data, int t, int z, int c)
       where T : unmanaged
    {
        var pixelType = Accessor.GetChannelPixelType(c, bp.UsesChannelSpecificPixelType);

        fixed (T* buffer = &data.GetPinnableReference())
        {
            var length = (long)data.Length * (long)sizeof(T);
            // Expected bytes are the region area times the bytes per pixel of channel c; for
            // example, a 100x50 region of a 2-byte type needs 10,000 bytes. Longer spans are
            // accepted, and only the expected length is passed on.
            var expectedLength = region.Area() * Zenlelio.Micro.Imaging.PixelHelper.GetBytesPerPixel(pixelType);

            if (length < expectedLength)
            {
                throw new ArgumentException($"Data size ({length} bytes) does not match the expected size ({expectedLength} bytes) for a {region.Area()} px region of type {pixelType}.", nameof(data));
            }

            return Write64(region, (nint)buffer, expectedLength, t, z, c);
        }
    }

    public bool Write64(Rectangle region, nint data, long dataSize, int t, int z, int c)
    {
        // Checked against the channel pixel type, which is the type used for the copy.
        var channelPixelType = Accessor.GetChannelPixelType(c, bp.UsesChannelSpecificPixelType);
        var channelBytesPerPixel = Zenlelio.Micro.Imaging.PixelHelper.GetBytesPerPixel(channelPixelType);
        // dataSize must be a whole number of pixels; it is not compared with the region size here.
        if ((dataSize % channelBytesPerPixel) != 0)
        {
            throw new ArgumentException($"Data size ({dataSize} bytes) is not a multiple of the pixel size ({channelBytesPerPixel} bytes) for pixel type {channelPixelType}.", nameof(dataSize));
        }

        SubsetBounds subsetBounds = GetSubregionBounds(region, t, z);
        subsetBounds.StartC = c;
        subsetBounds.SizeC = 1;

        // Runs before the copy accessor is created, so any sub-blocks added here exist when the
        // copy begins.
        EnsureSubBlockCoverage(subsetBounds.ToRect(), c, z, t);

        var pixelType = Accessor.GetChannelPixelType(c, bp.UsesChannelSpecificPixelType);
        var bytesPerPixel = Zenlelio.Micro.Imaging.PixelHelper.GetBytesPerPixel(pixelType);
        var pixelLength = ((long)region.Width * (long)bytesPerPixel);

        if (pixelLength > MaxWriteSizeBytes)
        {
            throw new ArgumentException("Data cannot be written. Region width is too large.", nameof(region));
        }

        using var accessor = Accessor.CreateAccessor(subsetBounds);
        try
        {
            bool result = true;
            // Example: with MaxWriteSizeBytes 1,000,000 and a 2000-byte row, each copy covers 500
            // rows.
            var maxRows = MaxWriteSizeBytes / (int)pixelLength;
            var rowBuffer = data;
            SubsetBounds rowSubsetBounds = subsetBounds.Clone();

            for (int row = 0; row < subsetBounds.SizeY; row += maxRows)
            {
                var height = Math.Min(region.Height - row, maxRows);
                var rowRegion = new Int32Rect(0, 0, region.Width, height);
                var rowLength = (rowRegion.Width * rowRegion.Height * bytesPerPixel);

                // Writes are unscaled, so strip rows map one-to-one to document rows.
                var jStart = subsetBounds.StartY + row;
                var jEnd = subsetBounds.StartY + row + height;
                rowSubsetBounds.StartY = jStart;
                rowSubsetBounds.SizeY = jEnd - rowSubsetBounds.StartY;

                result &= accessor.CopyPixelsFromBuffer(
                    rowSubsetBounds,
                    Int32Rect.Empty,
                    rowBuffer,
                    (int)rowLength,
                    region.Width * bytesPerPixel,
                    pixelType,
                    rowRegion,
                    Int32Rect.Empty,
                    default);

                rowBuffer += rowLength;
            }

            ((CziImageContainer)bp.Container).ImageDocument.SetModified();

            return result;
        }
        finally
        {
            // Runs even when a copy throws, giving the sub-accessor to the cache.
            cache.Add(accessor);
        }
    }

    /// <summary>
    /// With no sub-blocks at this C, Z and T, the whole rect is missing. Otherwise coverage is
    /// judged by the bounding box of the existing blocks, unioned with rect. The difference is
    /// split into full-width top and bottom bands, plus left and right bands as tall as the
    /// existing box. Example: an existing box of (0,0,1024,1024) and a rect of (0,0,1500,1024)
    /// leave only a right band of (1024,0,476,1024).
    /// </summary>
    internal void EnsureSubBlockCoverage(Int32Rect rect, int c, int z, int t)
    {
        SubsetBounds subsetBounds = new SubsetBounds()
        {
            StartC = c,
            SizeC = 1,
            StartZ = z,
            SizeZ = 1,
            StartT = t,
            SizeT = 1,
        };
        var existingSubBlocks = Accessor.GetSubBlocks(subsetBounds);

        global::System.Windows.Int32Rect[] missingRegions;
        if (existingSubBlocks.Count == 0)
        {
            missingRegions = [rect];
        }
        else
        {
            var existingRegion = existingSubBlocks.GetBounds().ToRect();
            var requiredRegion = existingRegion.Union(rect);

            if (existingRegion == requiredRegion)
            {
                return;
            }

            var top = new Int32Rect(requiredRegion.X, requiredRegion.Y, requiredRegion.Width, existingRegion.Y - requiredRegion.Y);
            var bottom = new Int32Rect(requiredRegion.X, existingRegion.Y + existingRegion.Height, requiredRegion.Width, requiredRegion.Height - top.Height - existingRegion.Height);
            var left = new Int32Rect(requiredRegion.X, existingRegion.Y, existingRegion.X - requiredRegion.X, existingRegion.Height);
            var right = new Int32Rect(existingRegion.X + existingRegion.Width, existingRegion.Y, requiredRegion.Width - left.Width - existingRegion.Width, existingRegion.Height);
            missingRegions = new Int32Rect[] { top, bottom, left, right }.Where(r => r.HasArea).ToArray();
        }

        var tiler = new calnera.ImageAbstraction.Czi.Tiling.MaxSizeFixedSizeTilingStrategy(1024, 1024);
        // Each missing band is tiled at most 1024x1024, and each tile becomes one sub-block for
        // this plane.
        var newSubBlocks = missingRegions.SelectMany(a => tiler.CreateTiles(a).Select(tile => CreateSubBlock(tile, c, z, t))).ToArray();
        if (newSubBlocks.Length == 0)
        {
            return;
        }

        ImageSubBlockCollection allSubBlocks = Accessor.GetAllSubBlocks();
        ImageSubBlockCollection documentSubBlocks = Accessor.ContainerDocument.SubBlocks;
        // When the accessor's collection is the document's own, the new blocks are added only
        // once.
        var collections = ReferenceEquals(allSubBlocks, documentSubBlocks) ? new[] { documentSubBlocks } : new[] { allSubBlocks, documentSubBlocks };
        foreach (var collection in collections)
        {
            foreach (var newSubBlock in newSubBlocks)
            {
                collection.Add(newSubBlock);
            }
        }
        Accessor.ContainerDocument.RecalculateBounds();
        UpdateAccessorBounds();
    }

    /// <summary>
    /// Starts from a clone of the accessor bounds so the other dimensions carry over. C, Z and T
    /// are pinned to the given plane, and M, when valid, to index 0. The block takes the accessor's
    /// overall pixel type, not a per-channel one.
    /// </summary>
    private ImageSubBlock CreateSubBlock(Int32Rect r, int c, int z, int t)
    {
        var bounds = Accessor.Bounds.Clone();
        bounds.StartX = r.X;
        bounds.StartY = r.Y;
        bounds.SizeX = r.Width;
        bounds.SizeY = r.Height;
        bounds.SizeC = 1;
        bounds.StartC = c;
        bounds.SizeZ = 1;
        bounds.StartZ = z;
        bounds.SizeT = 1;
        bounds.StartT = t;
        if (bounds.ValidM)
        {
            bounds.SizeM = 1;
            bounds.StartM = 0;
        }
        return new ImageSubBlock(this.Accessor.PixelType, bounds);
    }

    private SubsetBounds GetSubregionBounds(Rectangle region, int t, int z)
    {
        return Accessor.Bounds.GetSubregionBounds(region, t, z);
    }
}
