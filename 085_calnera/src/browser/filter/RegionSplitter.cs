/*
 * Divides a rectangle into a grid of roughly the requested number of tiles. ComputeSplits fixes
 * the columns and rows once at construction, and SplitCount is their product. GetSplit(i) returns
 * tile i in the region's coordinates, with tiles numbered row by row and meeting edge to edge.
 */
using System;

using System.Drawing;

namespace calnera.browser.filter
{
  public class RegionSplitter
  {
    private Rectangle m_Region;
    /// <summary>
    /// Holds [columns, rows], each at least 1.
    /// </summary>
    private UInt32[] m_Splits;

    public RegionSplitter(Rectangle region, UInt32 requestNumberOfSplits)
    {
      this.m_Region = region;
      this.m_Splits = ComputeSplits(region, requestNumberOfSplits);
    }

    public int SplitCount
    {
      get { return (int)(this.m_Splits[0] * this.m_Splits[1]); }
    }

    public Rectangle Region
    {
      get { return this.m_Region; }
    }

    public Rectangle GetSplit(int i)
    {
      if (i < 0 || i >= SplitCount)
      {
        throw new System.ArgumentOutOfRangeException("i");
      }

      // Row-major: with 3 columns, i = 4 gives ix 1 and iy 1.
      UInt32 ix = (UInt32)i % this.m_Splits[0];
      UInt32 iy = (UInt32)i / this.m_Splits[0];

      double size_x = (double)this.m_Region.Width / this.m_Splits[0];
      double size_y = (double)this.m_Region.Height / this.m_Splits[1];

      // Truncated edges are shared by neighbours: width 100 in 3 columns gives x ranges 0-33,
      // 33-66 and 66-100.
      int x1 = (int)(ix * size_x);
      int y1 = (int)(iy * size_y);

      // we could simply compute size_x but we can't just use ceil because
      // this can result in incomplete boxes. simply specify the last right edge
      int x2 = ((ix == this.m_Splits[0] - 1) ? this.m_Region.Width : (int)((ix + 1) * size_x));
      int y2 = ((iy == this.m_Splits[1] - 1) ? this.m_Region.Height : (int)((iy + 1) * size_y));

      // don't use unsigneds here because we want to be able to correctly handle
      // region that do not start at 0
      int x1r = this.m_Region.X + x1;
      int y1r = this.m_Region.Y + y1;

      return new Rectangle(x1r, y1r, x2 - x1, y2 - y1);
    }

    private static UInt32[] ComputeSplits(Rectangle region, UInt32 requestNumberOfSplits)
    {
      UInt32[] upperBound = new UInt32[2] { (UInt32)region.Width,
                                            (UInt32)region.Height };

      UInt32[] chunkSizes = new UInt32[2];
      chunkSizes[0] = (UInt32)region.Width;
      chunkSizes[1] = (UInt32)region.Height;

      UInt32[] splits = new UInt32[2];
      splits[0] = 1;
      splits[1] = 1;

      UInt32 imax;
      UInt32 c;
      int i;
      UInt32 cs;

      UInt32 count = 1;

      // Each pass grows the axis with the larger chunk, taking width on ties, and count tracks
      // columns times rows. Passes stop at the request or when that axis already has one split per
      // pixel. For 100 x 50 asking for 4, the grid goes 2x1, then 3x1; rows then win 50 over 33,
      // giving 3x2, which is six tiles, more than asked. Requests of 0 or 1 keep 1x1.
      if (1 < requestNumberOfSplits)
        do
        {
          for (c = 0, i = 1; i < 2; i++)
          {
            c = (chunkSizes[c] < chunkSizes[i] ? (UInt32)i : c);
          }
          imax = c;

          for (cs = 1, i = 0; i < 2; i++)
          {
            if (i != imax)
            {
              cs *= splits[i];
            }
          }

          count += cs;

          UInt32 split = splits[imax];
          if (split == upperBound[imax]) break;

          splits[imax] = split + 1;
          chunkSizes[imax] = upperBound[imax] / splits[imax];
        } while (count < requestNumberOfSplits);

      return splits;
    }
  }
}
