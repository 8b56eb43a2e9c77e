using calnera.objectstore.geometry;

using Newtonsoft.Json;

using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace calnera.objectstore.regionmask;

/// <summary>
/// Represents the actual occupied voxels of a region
/// </summary>
[JsonConverter(typeof(RegionMaskJsonConverter))]
public class RegionMask : IEnumerable<Scanline>
{
    private protected Bounds2D m_bounds;
    private protected Scanline[] m_scanlines;

    /// <summary>
    /// Bounds of the mask.
    /// </summary>
    public Bounds2D Bounds => m_bounds;

    /// <summary>
    /// The region mask is empty. Bounds are empty and scanline list is empty too 
    /// </summary>
    public static readonly RegionMask Empty = new RegionMask(new Bounds2D(0, 0, -1, -1), new Scanline[0]);

    /// <summary>
    /// A zero-sized side gives the shared Empty instance rather than a rectangle mask.
    /// </summary>
    public static RegionMask Full(Bounds2D bounds)
    {
        if (bounds.SizeX == 0 || bounds.SizeY == 0)
        {
            return Empty;
        }

        return new RectangleRegionMask(bounds);
    }

    public static RegionMask Point(int x, int y)
    {
        return new RectangleRegionMask(new Bounds2D(x, y, x, y));
    }


    /// <summary>
    /// Removes scanlines lines at the top and at the bottom and updates bounds if needed.
    /// </summary>
    public static RegionMask Trim(
        int startY,
        Scanline[] scanlines)
    {
        int min = int.MaxValue;
        int max = int.MinValue;

        int minIdx = int.MaxValue;
        int maxIdx = int.MinValue;

        for (int i = 0; i < scanlines.Length; i++)
        {
            Scanline scanline = scanlines[i];
            if (scanline.IsEmpty())
            {
                continue;
            }
            min = Math.Min(min, scanline.X1);
            max = Math.Max(max, scanline.X2);
            minIdx = Math.Min(minIdx, i);
            maxIdx = Math.Max(maxIdx, i);
        }

        if (minIdx > maxIdx)
        {
            return Empty;
        }

        if (maxIdx - minIdx + 1 < scanlines.Length)
        {
            // A range copy is made only when rows were dropped; otherwise the caller's array is
            // used directly.
            scanlines = scanlines.Skip(minIdx).Take(maxIdx - minIdx + 1).ToArray();
        }

        return new RegionMask(
            new Bounds2D(min, minIdx + startY, max, maxIdx + startY),
            scanlines);
    }

    /// <summary>
    /// Stores the array without copying; the caller must not change it afterwards, and its length
    /// should equal bounds.SizeY.
    /// </summary>
    public RegionMask(Bounds2D bounds, Scanline[] scanlines)
    {
        m_bounds = bounds;
        m_scanlines = scanlines;
    }

    /// <summary>
    /// Returns true if region mask has no scanlines.
    /// </summary>
    public bool IsEmpty => Count == 0;

    /// <summary>
    /// Number of scanlines in the mask
    /// </summary>
    public int Count => m_bounds.SizeY;

    /// <summary>
    /// Number of voxels covered by the mask
    /// </summary>
    public virtual long GetVoxelCount()
    {
        long count = 0;

        foreach (Scanline scanline in m_scanlines)
        {
            count += scanline.GetVoxelCount();
        }
        return count;
    }

    /// <summary>
    /// Get all scanlines
    /// </summary>
    public virtual Scanline[] GetAllScanLines()
    {
        return m_scanlines;
    }

    /// <summary>
    /// Gets scanline by y value
    /// </summary>
    public virtual Scanline GetScanLineAt(int y)
    {
        int idx = y - Bounds.Y1;

        if (idx >= m_scanlines.Length || idx < 0)
        {
            return Scanline.Empty;
        }

        return m_scanlines[idx];
    }

    /// <summary>
    /// Gets the y value of the given scanline
    /// </summary>
    public virtual int GetScanlineY(Scanline scanline)
    {
        // Uses Array.IndexOf, so with RectangleRegionMask, whose rows share one instance, this
        // always returns the first row's Y.
        return Array.IndexOf(m_scanlines, scanline) + Bounds.Y1;
    }

    /// <summary>
    /// Returns true if mask contains the given point
    /// </summary>
    public bool Contains(Point2D point)
    {
        return GetScanLineAt(point.Y).Contains(point.X);
    }

    /// <summary>
    /// Returns true if the mask contains the given point
    /// </summary>
    public bool Contains(int x, int y)
    {
        return GetScanLineAt(y).Contains(x);
    }

    /// <summary>
    /// Returns true if a point belongs to the mask but has a 4-neighbor that does not belong to the mask
    /// </summary>
    public bool IsAtBorder(int x, int y)
    {
        // The scanline checks left and right neighbours; the rows above and below are checked
        // here.
        if (GetScanLineAt(y).IsAtBorder(x))
            return true;

        if (!Contains(x, y - 1)) //Above
            return true;

        if (!Contains(x, y + 1)) //Below
            return true;             

        return false;
    }

    /// <summary>
    /// Returns whether or not the mask intersects with the given bounds.
    /// If the given bounds is zero sized a System.ArgumentOutOfRangeException is thrown.
    /// </summary>
    public bool Intersects(Bounds2D bounds)
    {
        //Something wrong with given bounds. We can't test.
        if (bounds.SizeX <= 0) throw new ArgumentOutOfRangeException("bounds", "SizeX cannot be negative or zero");
        if (bounds.SizeY <= 0) throw new ArgumentOutOfRangeException("bounds", "SizeY cannot be negative or zero");

        //Nothing will never intersect with anything.
        if (Count == 0) return false;

        //Coarse check to see if the bounds are even close to eachother
        if (bounds.X2 < Bounds.X1 || Bounds.X2 < bounds.X1)
            return false;

        if (bounds.Y2 < Bounds.Y1 || Bounds.Y2 < bounds.Y1)
            return false;

        //We're completely comprised, so intersecting.
        if (bounds.X1 <= Bounds.X1 && Bounds.X2 <= bounds.X2 &&
            bounds.Y1 <= Bounds.Y1 && Bounds.Y2 <= bounds.Y2)
            return true;

        //Actually need to do some testing
        int yMin = Math.Max(Bounds.Y1, bounds.Y1);
        int yMax = Math.Min(Bounds.Y2, bounds.Y2);

        for (int y = yMin; y <= yMax; y++)
        {
            Scanline test = GetScanLineAt(y);
            if (test.Items.Length == 0)
                continue;

            foreach (ScanlineItem item in test.Items)
            {
                // Items are assumed sorted by X1, so once an item starts past bounds.X2 no later
                // item can overlap.
                if (bounds.X2 < item.X1)
                    break;

                if (bounds.X1 > item.X2)
                    continue;

                return true;
            }
        }

        return false;
    }


    [Obsolete("Move to RegionMaskOperations", false)]
    public static RegionMask Translate(RegionMask mask, int xOffset, int yOffset)
    {
        // With zero offsets the same instance is returned, not a copy.
        if (xOffset == 0 && yOffset == 0)
        {
            return mask;
        }

        var bounds = new Bounds2D(mask.Bounds.X1 + xOffset, mask.Bounds.Y1 + yOffset,
            mask.Bounds.X2 + xOffset, mask.Bounds.Y2 + yOffset);

        Scanline[] scanlineArray;

        if (xOffset == 0)
        {
            // With only a Y shift, the row contents are unchanged and the array is shared with the
            // source mask.
            scanlineArray = mask.GetAllScanLines();
        }
        else
        {
            var org = mask.GetAllScanLines();

            scanlineArray = new Scanline[org.Length];

            if (xOffset != 0)
            {
                for (int i = 0; i < org.Length; i++)
                {
                    scanlineArray[i] = Translate(org[i], xOffset);
                }
            }
        }

        return new RegionMask(bounds, scanlineArray);
    }


    [Obsolete("Move to ScanlineOperations", false)]
    public static Scanline Translate(Scanline scanline, int xOffset)
    {
        var org = scanline.Items;
        var items = new ScanlineItem[org.Length];

        for (int j = 0; j < org.Length; j++)
        {
            ScanlineItem orgItem = org[j];
            items[j] = new ScanlineItem()
            {
                X1 = orgItem.X1 + xOffset,
                X2 = orgItem.X2 + xOffset
            };
        }

        return new Scanline(items);
    }

    /// <summary>
    /// Gets all points defined by the RegionMask
    /// </summary>
    public IEnumerable<(int, int)> Points()
    {
        for (int y = Bounds.Y1; y <= Bounds.Y2; y++)
        {
            foreach (int x in GetScanLineAt(y))
            {
                yield return (x, y);
            }
        }
    }

    IEnumerator<Scanline> IEnumerable<Scanline>.GetEnumerator()
    {
        return new Enumerator(this);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return new Enumerator(this);
    }

    /// <summary>
    /// Walks Y from Bounds.Y1 to Y2 through GetScanLineAt, so rectangle masks yield their shared
    /// row once per Y.
    /// </summary>
    private class Enumerator : IEnumerator<Scanline>
    {
        private int m_index;
        private Scanline m_current;
        private RegionMask m_regionmask;

        public Enumerator(RegionMask regionmask)
        {
            m_regionmask = regionmask;
            // Starts one before Y1 because MoveNext increments before reading.
            m_index = m_regionmask.Bounds.Y1 - 1;
            m_current = null;
        }

        Scanline IEnumerator<Scanline>.Current => m_current;

        object IEnumerator.Current => m_current;

        public void Dispose()
        {
            //nothing to do here
        }

        public bool MoveNext()
        {
            m_index++;

            // current index valid -> yield next result item
            if (m_index <= m_regionmask.Bounds.Y2)
            {
                m_current = m_regionmask.GetScanLineAt(m_index);
                return true;
            }

            m_current = null;

            return false;
        }

        public void Reset()
        {
            m_index = m_regionmask.Bounds.Y1 - 1;
            m_current = null;
        }
    }
}
