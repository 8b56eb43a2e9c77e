/*
 * Describes the spatial and channel layout of an image region: complete and cropped 4D bounds,
 * pixel size, channels and object tags. Every extent has an Original; a root extent points to
 * itself, and Clone and both Zoom overloads make copies that keep pointing at the same original,
 * so the IsZoomed and Zoom properties measure size changes against it. Offset and RemoveOffset
 * move both bounds together.
 */
using calnera.ImageAbstraction;

namespace calnera.analysis.core;

public class Extent : IReadOnlyExtent
{
    internal Extent()
    {
        // A root extent is its own original, so its zoom ratios are 1 and IsZoomed is false.
        Original = this;

        CompleteBounds = default;
        CroppedBounds = default;

        PixelSize = new PixelSize(1,1,1);
        Channels = Array.Empty<ChannelIdentifier>();
        ObjectTags = Array.Empty<ObjectTagIdentifier>();
    }

    public Extent(IReadOnlyExtent original)
    {
        Original = original;

        CompleteBounds = default;
        CroppedBounds = default;

        PixelSize = new PixelSize(1,1,1);
        Channels = Array.Empty<ChannelIdentifier>();
        ObjectTags = Array.Empty<ObjectTagIdentifier>();
    }

    public Extent(IImage5D imageSet)
    {
        var imageSetBounds = imageSet.Bounds;

        Original = this;

        // The channel dimension is left out of the bounds; channels are described by the Channels
        // array, one identifier per index from 0 to SizeC - 1.
        var bounds = new Bounds4D(imageSetBounds.Bounds2D, imageSetBounds.Z, imageSetBounds.MaxZ,
                                                           imageSetBounds.T, imageSetBounds.MaxT);
        CroppedBounds = bounds;
        CompleteBounds = bounds;

        PixelSize = imageSet.PixelSize;
        Channels = ChannelIdentifierBuilder.FromImageSet(null, imageSet, Enumerable.Range(0, imageSetBounds.SizeC).ToArray());
        ObjectTags = Array.Empty<ObjectTagIdentifier>();
    }

    public Extent Clone()
    {
        // Passing Original rather than this keeps the copy tied to the root, so cloning a root
        // does not make the copy a new root. The Channels and ObjectTags arrays are shared with
        // the copy, not duplicated.
        return new Extent(Original)
        {
            CompleteBounds = CompleteBounds,
            CroppedBounds = CroppedBounds,

            PixelSize = PixelSize,
            Channels = Channels,
            ObjectTags = ObjectTags,
        };
    }

    public IReadOnlyExtent Original { get; }

    public Bounds4D CompleteBounds { get; set; }
    public Bounds4D CroppedBounds { get; set; }

    public PixelSize PixelSize { get; set; }
    public ChannelIdentifier[] Channels { get; set; }
    public ObjectTagIdentifier[] ObjectTags { get; set; }

    public bool IsVolume => CroppedBounds.SizeZ > 1;

    public void RemoveOffset()
    {
        // Reads the cropped start before the next line resets it; swapping the two steps would
        // shift the complete bounds by zero.
        CompleteBounds = CompleteBounds.Offset(-CroppedBounds.X1, -CroppedBounds.Y1, -CroppedBounds.Z1, -CroppedBounds.T1);
        CroppedBounds = CroppedBounds.RemoveOffset();
    }

    public void Offset(int x, int y, int z, int t)
    {
        CompleteBounds = CompleteBounds.Offset(x, y, z, t);
        CroppedBounds = CroppedBounds.Offset(x, y, z, t);
    }

    public PixelType PixelType => (Channels != null && Channels.Length > 0) ? Channels[0].PixelType : PixelType.Undefined;

    public bool IsZoomedInX => (Original.CompleteBounds.SizeX != CompleteBounds.SizeX);
    public bool IsZoomedInY => (Original.CompleteBounds.SizeY != CompleteBounds.SizeY);
    public bool IsZoomedInZ => (Original.CompleteBounds.SizeZ != CompleteBounds.SizeZ);
    public bool IsZoomedInXY => IsZoomedInX || IsZoomedInY;

    public bool IsZoomed => IsZoomedInX || IsZoomedInY || IsZoomedInZ;

    /// <summary>
    /// Ratio of original size to current size: if scaling leaves an original width of 1000 at 500,
    /// ZoomX is 2.
    /// </summary>
    public double ZoomX => (((double)Original.CompleteBounds.SizeX) / CompleteBounds.SizeX);
    public double ZoomY => (((double)Original.CompleteBounds.SizeY) / CompleteBounds.SizeY);
    public double ZoomZ => (((double)Original.CompleteBounds.SizeZ) / CompleteBounds.SizeZ);

    /// <summary>
    /// Only shrinking is accepted: factor must lie in (0, 1]. Pixel size is divided by the factor,
    /// so 0.5 turns a spacing of 1.0 into 2.0; with zoomXYOnly the Z size and spacing stay as they
    /// are.
    /// </summary>
    public Extent Zoom(double factor, bool zoomXYOnly)
    {
        var extent = Clone();

        if ((factor <= 0) || (factor > 1))
            throw new ArgumentException("Invalid zoom factor");

        if (factor == 1)
            return extent;

        var zoomZ = zoomXYOnly ? 1 : factor;
        extent.CompleteBounds = Bounds4D.Scale(CompleteBounds, factor, factor, zoomZ);
        extent.CroppedBounds = Bounds4D.Scale(CroppedBounds, factor, factor, zoomZ);
        extent.PixelSize = new PixelSize(PixelSize.X / factor, PixelSize.Y / factor, PixelSize.Z / zoomZ);

        return extent;
    }

    /// <summary>
    /// Unlike the single-factor overload, factors above 1 are allowed, and each axis is scaled and
    /// its spacing divided on its own.
    /// </summary>
    public Extent Zoom(double factorX, double factorY, double factorZ)
    {
        var extent = Clone();

        if ((factorX <= 0) || (factorY <= 0) || (factorZ <= 0))
            throw new ArgumentException("Invalid zoom factor");

        if ((factorX == 1) && (factorY == 1) && (factorZ == 1))
            return extent;

        extent.CompleteBounds = Bounds4D.Scale(CompleteBounds, factorX, factorY, factorZ);
        extent.CroppedBounds = Bounds4D.Scale(CroppedBounds, factorX, factorY, factorZ);
        extent.PixelSize = new PixelSize(PixelSize.X / factorX, PixelSize.Y / factorY, PixelSize.Z / factorZ);

        return extent;
    }
}
