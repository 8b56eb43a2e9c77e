/*
 * Describes an inclusive 3-D voxel box with per-axis pixel sizes and a time index, where each size
 * is max minus min plus one. Index turns a voxel coordinate into a flat offset with X varying
 * fastest, then Y, then Z. MaintainMinimumDimensionSize grows each axis on its own to a requested
 * minimum length, either centred on the current range or placed inside an optional preferred
 * region, and returns a copy that keeps the pixel sizes and T.
 */
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;

namespace calnera.processing.data;

public record struct BlockBounds : IEquatable<BlockBounds>
{
    public int X1, X2;
    public int Y1, Y2;
    public int Z1, Z2;

    /// <summary>
    /// Bounds are inclusive, so X1 == X2 gives a size of 1.
    /// </summary>
    public int SizeX => X2 - X1 + 1;
    public int SizeY => Y2 - Y1 + 1;
    public int SizeZ => Z2 - Z1 + 1;

    public double PixelSizeX;
    public double PixelSizeY;
    public double PixelSizeZ;
    public int T;

    public Bounds2D Bounds2D => new Bounds2D(X1, Y1, X2, Y2);

    /// <summary>
    /// Each size is widened to long before multiplying, so large blocks do not overflow int
    /// arithmetic.
    /// </summary>
    public long Volume => (long)SizeX * (long)SizeY * (long)SizeZ;

    public BlockBounds(IImage5D image, int t = 0)
    {
        X1 = image.Bounds.X;
        X2 = image.Bounds.MaxX;

        Y1 = image.Bounds.Y;
        Y2 = image.Bounds.MaxY;

        Z1 = image.Bounds.Z;
        Z2 = image.Bounds.MaxZ;

        PixelSizeX = image.PixelSize.X;
        PixelSizeY = image.PixelSize.Y;
        PixelSizeZ = image.PixelSize.Z;

        T = t;
    }

    /// <summary>
    /// Builds a single-plane block: Z spans only 0..0 and T is 0.
    /// </summary>
    public BlockBounds(PixelSize pixelSize, Bounds2D bounds)
    {
        X1 = bounds.X1;
        X2 = bounds.X2;

        Y1 = bounds.Y1;
        Y2 = bounds.Y2;

        PixelSizeX = pixelSize.X;
        PixelSizeY = pixelSize.Y;
        PixelSizeZ = pixelSize.Z;

        Z1 = 0;
        Z2 = 0;

        T = 0;
    }

    /// <summary>
    /// Example: with X1=10, Y1=0, Z1=0, SizeX=4 and SizeY=3, the voxel (11,2,1) maps to 1*12 + 2*4
    /// + 1 = 21. Coordinates are not range-checked.
    /// </summary>
    public int Index(int x, int y, int z) => (z - Z1) * SizeY * SizeX + (y - Y1) * SizeX + (x - X1);

    public BlockBounds MaintainMinimumDimensionSize(BlockBounds? preferredBounds, int minimumDimensionSize)
    {
        return MaintainMinimumDimensionSize(preferredBounds, minimumDimensionSize, minimumDimensionSize, minimumDimensionSize);
    }

    /// <summary>
    /// Each axis is adjusted independently by the static helper, and each new max is rebuilt as min
    /// + size - 1.
    /// </summary>
    public BlockBounds MaintainMinimumDimensionSize(BlockBounds? preferredRegion, int minimumDimensionSizeX, int minimumDimensionSizeY, int minimumDimensionSizeZ, bool enforceMinimum = false)
    {
        MaintainMinimumDimensionSize(X1, SizeX, preferredRegion?.X1, preferredRegion?.SizeX, minimumDimensionSizeX, out int updatedX, out int updatedSizeX, enforceMinimum);
        MaintainMinimumDimensionSize(Y1, SizeY, preferredRegion?.Y1, preferredRegion?.SizeY, minimumDimensionSizeY, out int updatedY, out int updatedSizeY, enforceMinimum);
        MaintainMinimumDimensionSize(Z1, SizeZ, preferredRegion?.Z1, preferredRegion?.SizeZ, minimumDimensionSizeZ, out int updatedZ, out int updatedSizeZ, enforceMinimum);

        return this with
        {
            X1 = updatedX,
            Y1 = updatedY,
            Z1 = updatedZ,
            X2 = updatedX + updatedSizeX - 1,
            Y2 = updatedY + updatedSizeY - 1,
            Z2 = updatedZ + updatedSizeZ - 1
        };
    }

    private static void MaintainMinimumDimensionSize(int currentMin, int currentSize, int? preferredMin, int? preferredSize, int minimumDimensionSize, out int newMin, out int newSize, bool enforceMinimum)
    {
        newMin = currentMin;
        newSize = currentSize;

        // An axis of size 1 is left flat unless enforceMinimum is set, so a 2-D block keeps a
        // single Z plane. An axis already at or above the minimum is left unchanged.
        if ((!enforceMinimum && newSize == 1) || newSize >= minimumDimensionSize)
            return;

        if (preferredMin.HasValue)
        {
            // When the preferred region is no longer than the minimum, the whole preferred range
            // is adopted, even if it is shorter than the minimum. This path relies on
            // preferredSize having a value whenever preferredMin does.
            if (minimumDimensionSize >= preferredSize!.Value)
            {
                newMin = preferredMin.Value;
                newSize = preferredSize.Value;
            }
            else
            {
                // Example: size 4 and minimum 10 give missingHalf = 3.
                int missingHalf = (minimumDimensionSize - newSize) / 2;

                // If the current start lies within missingHalf of the preferred start, the grown
                // range snaps to the preferred start.
                if (newMin - preferredMin.Value < missingHalf)
                {
                    newMin = preferredMin.Value;
                }
                else
                {
                    int preferredMax = preferredMin.Value + preferredSize.Value;
                    int max = newMin + newSize;

                    // preferredMax and max are exclusive ends. Near the preferred end the range is
                    // aligned to finish there; otherwise it grows by missingHalf on the low side.
                    if (preferredMax - max < missingHalf)
                        newMin = preferredMax - minimumDimensionSize;
                    else
                        newMin = newMin - missingHalf;
                }

                newSize = minimumDimensionSize;
                return;
            }
        }

        // Without a preferred region the range grows around its centre, and an odd shortfall puts
        // the extra voxel at the high end. Example: min 5, size 4, minimum 9 gives newMin 3 and a
        // range of 3..11.
        newMin = newMin - (minimumDimensionSize - newSize) / 2;
        newSize = minimumDimensionSize;
    }
}
