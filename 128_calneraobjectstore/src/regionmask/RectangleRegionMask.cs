/*
 * Represents an axis-aligned filled rectangle with one Scanline spanning X1..X2, shared by every
 * row of the bounds instead of stored per row.
 */
using calnera.objectstore.geometry;

namespace calnera.objectstore.regionmask;

public class RectangleRegionMask : RegionMask
{
    public RectangleRegionMask(Bounds2D bounds) : base(bounds, null)
    {
        ScanlineItem scanlineItem = new ScanlineItem()
        {
            X1 = bounds.X1,
            X2 = bounds.X2
        };

        Scanline scanline = new Scanline(new ScanlineItem[] { scanlineItem });

        m_scanlines = [scanline];
    }

    public override long GetVoxelCount()
    {
        // Computed in long so that large bounds cannot overflow int.
        return (long)m_bounds.SizeX * m_bounds.SizeY;
    }

    public override Scanline GetScanLineAt(int y)
    {
        if (y < Bounds.Y1 || y > Bounds.Y2)
        {
            return Scanline.Empty;
        }

        // Every row inside the bounds returns the same shared instance.
        return m_scanlines[0];
    }

    /// <summary>
    /// Gets all ScanLines of the ROI.
    /// </summary>
    /// <returns>An array with one scanline per row of the bounds.</returns>
    public override Scanline[] GetAllScanLines()
    {
        int count = m_bounds.Y2 - m_bounds.Y1 + 1;
        Scanline[] scanlines = new Scanline[count];

        for(int i = 0; i < count; i++)
        {
            // The array repeats that one instance for every row.
            scanlines[i] = m_scanlines[0];
        }

        return scanlines;
    }
}
