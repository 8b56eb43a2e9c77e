namespace Zenlelio.Micro.Native.Implementation
{
  using System;

  using Zenlelio.Micro.Native.Interfaces;
  using Zenlelio.Micro.Native.Implementation.Interop;

  /// <summary>Implementation/Singleton to convert cracks into polygon description.</summary>
  internal class CracksToPolygon : ICracksToPolygon
  {
    /// <summary>The static instance of the interface to main library.</summary>
    private static readonly Lazy<CracksToPolygon> LazyInstance = new Lazy<CracksToPolygon>(() => { return new CracksToPolygon(); });

    /// <summary>Gets the singleton instance of the interface to invoke library methods.</summary>
    /// <value>The instance.</value>
    public static CracksToPolygon Instance => LazyInstance.Value;

    /// <summary>This method calculates a polygon from a rectangle with given cracks by a edgefollowing-algorithm with a given starting point.</summary>
    /// <param name="cracks">List of cracks.</param>
    /// <param name="cracksCount">Count of cracks.</param>
    /// <param name="start">Start point of edgefollowing-algorithm.</param>
    /// <param name="bitmapPixelWidthScale">The bitmap pixel width scale.</param>
    /// <param name="bitmapPixelHeightScale">The bitmap pixel height scale.</param>
    /// <param name="offsetX">Offset for the polygon in x-direction.</param>
    /// <param name="offsetY">Offset for the polygon in y-direction.</param>
    /// <param name="points">The points of the polygon allocated by the caller.</param>
    /// <param name="pointsCnt">The count of points in the buffer pointed to by <paramref name="points"/>.</param>
    /// <param name="pointsUsed">OUT: The number of points used (i.e., a minimum of this value and <paramref name="pointsCnt"/>).</param>
    /// <returns>
    ///   <c>true</c> if function succeeded; otherwise <c>false</c>.</returns>
    /// <exception cref="System.ArgumentNullException">If <paramref name="cracks"/> is null or <paramref name="points"/> is null and <paramref name="pointsCnt"/> greater than 0.</exception>
    /// <remarks>
    /// Crack description A crack is defined as an unsigned char bitmask where:
    /// BIT 0 represents a crack between the horizontal lines of (x,y) and (x+1)(y) BIT 1 represents a crack between the horizontal lines of (x,y+1) and (x+1)(y+1)
    /// BIT 2 represents a crack between the vertical lines of (x,y) and (x,y+1) BIT 3 represents a crack between the vertical lines of 8x+1,y) and (x+1,y+1).
    /// </remarks>
    public bool CrackToPolygon(ushort[] cracks, int cracksCount, in PointDouble start, double bitmapPixelWidthScale, double bitmapPixelHeightScale, double offsetX, double offsetY, System.Drawing.Point[] points, int pointsCnt, ref int pointsUsed)
    {
      // Arg checks.
      if (cracks == null)
      {
        // Null is rejected before any native call, but cracksCount is not checked against
        // cracks.Length.
        throw new ArgumentNullException(nameof(cracks));
      }

      // A null points array is allowed only when pointsCnt is 0 or less. A negative pointsCnt then
      // fails with OverflowException in Convert.ToUInt32.
      if (pointsCnt > 0 && points == null)
      {
        throw new ArgumentNullException(nameof(points));
      }

      uint ptsUsed = 0;
      // A negative cracksCount throws OverflowException before the native call is made.
      var rc = NativeInterop.Instance.CracksToPolygon(cracks, Convert.ToUInt32(cracksCount), in start, bitmapPixelWidthScale, bitmapPixelHeightScale, offsetX, offsetY, points, Convert.ToUInt32(pointsCnt), ref ptsUsed);

      // The count is copied back even when rc is false, so pointsUsed always reflects what the
      // native side reported.
      pointsUsed = Convert.ToInt32(ptsUsed);

      return rc;
    }

    /// <inheritdoc cref="ICracksToPolygon.CrackToPolygon(ushort[], int, in PointDouble, double, double, double, double, System.Drawing.Point[], int, ref int)"/>
    bool ICracksToPolygon.CrackToPolygon(ushort[] cracks, int cracksCount, in PointDouble start, double bitmapPixelWidthScale, double bitmapPixelHeightScale, double offsetX, double offsetY, System.Drawing.Point[] points, int pointsCnt, ref int pointsUsed)
    {
      // The explicit interface member forwards to the public method so both routes apply the same
      // argument checks.
      return this.CrackToPolygon(cracks, cracksCount, in start, bitmapPixelWidthScale, bitmapPixelHeightScale, offsetX, offsetY, points, pointsCnt, ref pointsUsed);
    }
  }
}
