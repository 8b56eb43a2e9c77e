/*
 * Blends two region masks into an in-between shape for a parameter t between 0 and 1. Interpolate
 * rescales both masks onto bounds lerped between theirs. It then grows each mask by a dilation
 * that shrinks as t nears that mask's own end, keeps the part inside the other mask, and unions
 * the two results. Large dilations go through ZoomingBasedDilation, which dilates a shrunk copy
 * and stretches it back with InterpolatedZoom. InterpolatedZoom blends adjacent source rows pixel
 * by pixel using ScanlineDistanceIterator.
 */
using calnera.objectstore.geometry;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace calnera.objectstore.regionmask
{
  public class RegionMaskInterpolator
  {
    /// <summary>
    /// Radius at and above which ZoomingBasedDilation switches to the shrink, dilate and stretch
    /// path. It is static, so one setting applies to every call, including both parallel tasks in
    /// Interpolate.
    /// </summary>
    public static int MaximumDilation { get; set; } = 100;

    /// <summary>
    /// Walks a scanline's items in step with a rising x to give each x's distance to the nearest
    /// item.
    /// </summary>
    private class ScanlineDistanceIterator
    {
      private Scanline m_scanline;
      private int m_currentIndex;

      public ScanlineDistanceIterator(Scanline scanline)
      {
        m_scanline = scanline;
      }

      /// <summary>
      /// Returns 0 when x lies in an item, else the smaller gap to the next item's start or the
      /// previous item's end, or Int32.MaxValue for a scanline with no items. The index moves at
      /// most one item per call, so x must rise by at most one between calls, over sorted items
      /// that do not overlap. Example: items [2,4] and [10,12] at x=6 give min(10-6, 6-4) = 2.
      /// </summary>
      public int ClosestDistance(int x)
      {
        if (m_currentIndex < m_scanline.Items.Length)
        {
          if (m_scanline.Items[m_currentIndex].X2 < x)
          {
            m_currentIndex++;
          }
        }

        int dist = Int32.MaxValue;
        if (m_currentIndex < m_scanline.Items.Length)
        {
          var item = m_scanline.Items[m_currentIndex];
          if (item.X1 <= x)
          {
            return 0;
          }
          else
          {
            dist = item.X1 - x;
          }
        }

        if (m_currentIndex > 0)
        {
          var item = m_scanline.Items[m_currentIndex - 1];
          dist = Math.Min(dist, x - item.X2);
        }

        return dist;
      }
    }

    public static RegionMask Interpolate(RegionMask maskA, RegionMask maskB, double t)
    {
      // A t within 0.001 of either end returns that input unchanged, without rescaling.
      if (t <= 0.001)
      {
        return maskA;
      }
      else if (t >= 0.999)
      {
        return maskB;
      }
      else if (maskA.IsEmpty || maskB.IsEmpty)
      {
        // Checked only after the end cases, so a t near 0 or 1 still returns the chosen mask even
        // when the other is empty.
        return RegionMask.Empty;
      }

      double factor1 = (1 - t);
      double factor2 = t;
      // Each edge is the rounded lerp of the two masks' edges, held no further out than the outer
      // of the two.
      var bounds = new Bounds2D(Math.Max(Math.Min(maskA.Bounds.X1, maskB.Bounds.X1), (int)Math.Round(factor1 * maskA.Bounds.X1 + factor2 * maskB.Bounds.X1)),
                                Math.Max(Math.Min(maskA.Bounds.Y1, maskB.Bounds.Y1), (int)Math.Round(factor1 * maskA.Bounds.Y1 + factor2 * maskB.Bounds.Y1)),
                                Math.Min(Math.Max(maskA.Bounds.X2, maskB.Bounds.X2), (int)Math.Round(factor1 * maskA.Bounds.X2 + factor2 * maskB.Bounds.X2)),
                                Math.Min(Math.Max(maskA.Bounds.Y2, maskB.Bounds.Y2), (int)Math.Round(factor1 * maskA.Bounds.Y2 + factor2 * maskB.Bounds.Y2)));
      maskA = ExtractScaledMask(maskA, bounds);
      maskB = ExtractScaledMask(maskB, bounds);

      // The dilation budget is half the shorter side of the blended bounds, and each radius scales
      // with the cube of the other mask's weight. Example: t=0.5 on 100x60 bounds gives maxSize 30
      // and a radius of round(0.125*30)=4 for both masks.
      int maxSize = Math.Min(bounds.SizeX, bounds.SizeY) / 2;
      RegionMask dilatedMaskA = RegionMask.Empty;
      RegionMask dilatedMaskB = RegionMask.Empty;

      // Both dilations run in parallel, and WaitAll keeps the captured locals from being read
      // before both tasks have assigned them.
      Task.WaitAll(Task.Factory.StartNew(() => dilatedMaskA = RegionMaskOperations.Intersection(ZoomingBasedDilation(maskA, (int)Math.Round(Math.Pow(factor2, 3) * maxSize)), maskB)),
                   Task.Factory.StartNew(() => dilatedMaskB = RegionMaskOperations.Intersection(ZoomingBasedDilation(maskB, (int)Math.Round(Math.Pow(factor1, 3) * maxSize)), maskA)));

      return RegionMaskOperations.Union(dilatedMaskA, dilatedMaskB);
    }

    /// <summary>
    /// Moves the mask's corner to the bounds' corner and stretches each axis by the ratio of the
    /// sizes, so both inputs share one grid.
    /// </summary>
    private static RegionMask ExtractScaledMask(RegionMask mask, Bounds2D bounds)
    {
      return RegionMaskOperations.Zoom(mask, mask.Bounds.X1, mask.Bounds.Y1, bounds.X1, bounds.Y1, (double)bounds.SizeX / mask.Bounds.SizeX, (double)bounds.SizeY / mask.Bounds.SizeY);
    }

    /// <summary>
    /// Radii below MaximumDilation dilate directly. Larger ones shrink the mask by
    /// MaximumDilation/amount, dilate it by about MaximumDilation, crop it to the shrunk bounds and
    /// stretch it back. Example: amount 200, limit 100 and a 400x300 mask give factor 0.5, diff
    /// 250, diff2 150 and dilationSize 100.
    /// </summary>
    private static RegionMask ZoomingBasedDilation(RegionMask mask, int amount)
    {
      double maximumDilation = MaximumDilation;
      if (amount < maximumDilation)
      {
        return RegionMaskOperations.Dilation(mask, amount);
      }
      else
      {
        double factor = maximumDilation / amount;
        int maxSize = Math.Min(mask.Bounds.SizeX, mask.Bounds.SizeY);
        var diff = (Math.Min(mask.Bounds.SizeX, mask.Bounds.SizeY) + amount) * factor;
        var diff2 = (int)maxSize * factor;
        var dilationSize = (int)Math.Round(Math.Floor(diff) - Math.Ceiling(diff2));

        RegionMask newMask = RegionMaskOperations.Zoom(mask, mask.Bounds.X1, mask.Bounds.Y1, 0, 0, factor, factor);
        return InterpolatedZoom(RegionMaskOperations.Crop(RegionMaskOperations.Dilation(newMask, dilationSize), newMask.Bounds), mask.Bounds);
      }
    }

    /// <summary>
    /// Stretches a mask onto bounds of another size. Each source row is zoomed across once, and
    /// each pair of adjacent rows is blended over the target rows between them.
    /// </summary>
    private static RegionMask InterpolatedZoom(RegionMask mask, Bounds2D bounds)
    {
      if (mask.IsEmpty)
      {
        return mask;
      }
      else if (mask.Bounds.X1 == bounds.X1 && mask.Bounds.X2 == bounds.X2 && mask.Bounds.Y1 == bounds.Y1 && mask.Bounds.Y2 == bounds.Y2)
      {
        return mask;
      }
      else if (mask.Bounds.SizeX == bounds.SizeX && mask.Bounds.SizeY == bounds.SizeY)
      {
        return RegionMask.Translate(mask, bounds.X1 - mask.Bounds.X1, bounds.Y1 - mask.Bounds.Y1);
      }

      var x0 = mask.Bounds.X1;
      var x2 = bounds.X1;

      var dx = (double)bounds.SizeX / mask.Bounds.SizeX;
      // Rows are spaced over SizeY-1 gaps. Example: 5 source rows onto 9 targets give dy 2.25, so
      // rows 0-1 fill targets 0..3 with factors 0, 1/3, 2/3 and 1, and rows 1-2 fill targets 2..5,
      // overwriting the shared rows. The last pair's ceiling of 9 is clamped to row 8 by the Min.
      var dy = (double)bounds.SizeY / (mask.Bounds.SizeY - 1);

      var scanlines = new Scanline[bounds.SizeY];

      int y1 = mask.Bounds.Y1;
      var scanline1 = RegionMaskOperations.Zoom(mask.GetScanLineAt(y1), x0, x2, dx);
      int y2 = mask.Bounds.Y1 + 1;
      while (y2 <= mask.Bounds.Y2)
      {
        var scanline2 = RegionMaskOperations.Zoom(mask.GetScanLineAt(y2), x0, x2, dx);

        var startY = (int)Math.Floor((y1 - mask.Bounds.Y1) * dy) + bounds.Y1;
        var endY = Math.Min(bounds.Y2, (int)Math.Ceiling((y2 - mask.Bounds.Y1) * dy) + bounds.Y1);
        double numScanlines = endY - startY;
        for (int y = startY; y <= endY; y++)
        {
          double factor = (y - startY) / numScanlines;
          scanlines[y - bounds.Y1] = InterpolateScanline(bounds.X1, bounds.X2, (int)dx, scanline1, scanline2, factor);
        }

        // Reuses the zoomed row, so each source row is zoomed only once.
        scanline1 = scanline2;
        y1 = y2;
        y2++;
      }
      return new RegionMask(bounds, scanlines);
    }

    /// <summary>
    /// Factors close to 0 or 1, or an empty neighbour, return one input row as is and skip the
    /// per-pixel blend.
    /// </summary>
    private static Scanline InterpolateScanline(int x1, int x2, int maxDist, Scanline last, Scanline next, double factor)
    {
      if (factor < 0.001 || next.IsEmpty())
      {
        return last;
      }
      else if (factor > 0.999 || last.IsEmpty())
      {
        return next;
      }
      else
      {
        var builder = new ScanlineBuilder();
        InterpolateScanlineVoxelBased(builder, x1, x2, maxDist, last, next, factor, 1 - factor);
        return builder.GetScanline();
      }
    }

    /// <summary>
    /// Keeps a pixel that lies in both rows, or in one row and close enough to the other; pixels in
    /// neither row are never kept. With factor f, a pixel only in last needs a distance to next of
    /// at most maxDist*(1-f), and a pixel only in next needs a distance to last of at most
    /// maxDist*f. Example: maxDist 3 and f=1/3 allow 2 and 1.
    /// </summary>
    private static void InterpolateScanlineVoxelBased(ScanlineBuilder builder, int x1, int x2, int maxDist, Scanline scanline1, Scanline scanline2, double factor1, double factor2)
    {
      var distIt1 = new ScanlineDistanceIterator(scanline1);
      var distIt2 = new ScanlineDistanceIterator(scanline2);
      for (int x = x1; x <= x2; x++)
      {
        int dist1 = distIt1.ClosestDistance(x);
        int dist2 = distIt2.ClosestDistance(x);

        if (dist1 == 0 || dist2 == 0)
        {
          if (dist1 == 0 && dist2 == 0)
          {
            builder.Add(x);
          }
          else if (dist1 == 0)
          {
            if (dist2 <= (maxDist * factor2))
            {
              builder.Add(x);
            }
          }
          else
          {
            if (dist1 <= (maxDist * factor1))
            {
              builder.Add(x);
            }
          }
        }
      }
    }
  }
}
