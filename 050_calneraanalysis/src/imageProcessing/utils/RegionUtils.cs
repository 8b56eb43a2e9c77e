/*
 * Extension helpers for extents, regions and block bounds. The subset methods narrow an Extent's
 * CroppedBounds to one frame, one plane, or both, always assigning to a Clone() of the extent
 * rather than to the argument, except when no narrowing is requested. MaintainMinimumDimensionSize
 * grows an ImageRegion axis by axis to a minimum length, either centred on the region or kept
 * inside an optional preferred region. The GetBounds overloads turn an ImageRegion or a
 * System.Drawing Rectangle into BlockBounds that carry the pixel size of an extent or storage.
 */
using System.Drawing;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;

namespace calnera.analysis.imageProcessing.utils
{
  public static class RegionUtils
  {
    /// <summary>
    /// Gets the extent of a <paramref name="storage"/> while updating its <see cref="Extent.CroppedBounds"/> according 
    /// to the given <paramref name="channel"/>.
    /// </summary>
    /// <param name="storage">The storage.</param>
    /// <param name="channel">The channel.</param>
    /// <returns></returns>
    public static Extent GetAvailableExtent(this VoxelStorage storage, ChannelIdentifier channel)
    {
      Extent result = storage.Extent.Clone();
      // Only CroppedBounds changes; it becomes the usable data bounds that the storage reports for
      // this channel.
      result.CroppedBounds = storage.GetUsableDataBoundsForChannel(channel);
      return result;
    }


    public static Extent GetSubset(this Extent extent, int frame)
    {
      Extent result = extent.Clone();

      result.CroppedBounds = result.CroppedBounds.SetT(frame);

      return result;
    }

    public static Extent GetSubset(this Extent extent, int frame, int plane)
    {
      Extent result = extent.Clone();

      var bounds = result.CroppedBounds;
      // SetZ and SetT are applied to a local copy of the bounds, which is then assigned back to
      // the cloned extent.
      bounds = bounds.SetZ(plane);
      bounds = bounds.SetT(frame);
      result.CroppedBounds = bounds;

      return result;
    }

    /// <summary>
    /// Returns a subset of the specified <paramref name="extent"/> depending on the <paramref name="flags"/>;
    /// if the settings is SingleFrame then returned extent is reduced to the first frame of the given subset.
    /// If the setting is SinglePlane then the extent is set to the first plane of the subset. If both flags are
    /// not set then the returned extent is the unchanged extent.
    /// </summary>
    /// <param name="extent"></param>
    /// <param name="subset"></param>
    /// <param name="flags"></param>
    /// <returns></returns>
    public static Extent GetSubset(this Extent extent, Extent subset, ProcessingFlags flags)
    {
      var singlePlane = flags.HasFlag(ProcessingFlags.SinglePlane);
      var singleFrame = flags.HasFlag(ProcessingFlags.SingleFrame);

      if (!singlePlane && !singleFrame)
      {
        // With neither flag set, the same Extent instance is returned, not a clone, so changes to
        // the result also reach the caller's extent.
        return extent;
      }

      Extent result = extent.Clone();

      var bounds = result.CroppedBounds;
      if (singlePlane)
      {
        // The plane is taken from the start (Z1) of the subset's bounds; the frame below is taken
        // from T1.
        bounds = bounds.SetZ(subset.CroppedBounds.Z1);
      }

      if (singleFrame)
      {
        bounds = bounds.SetT(subset.CroppedBounds.T1);
      }
      
      result.CroppedBounds = bounds;

      return result;
    }


    public static ImageRegion MaintainMinimumDimensionSize(this ImageRegion region,
                                                            int minimumDimensionSize)
    {
      // Passing no preferred region means each axis is grown around its own centre. With
      // enforceMinimum false, axes of length 1 are left unchanged.
      return MaintainMinimumDimensionSize(region,
        null,
        minimumDimensionSize, minimumDimensionSize, minimumDimensionSize);

    }

    public static ImageRegion MaintainMinimumDimensionSize(this ImageRegion region,
                                                            ImageRegion? preferredRegion,
                                                            int minimumDimensionSizeX,
                                                            int minimumDimensionSizeY,
                                                            int minimumDimensionSizeZ,
                                                            bool enforceMinimum = false)
    {
      int x, w;
      MaintainMinimumDimensionSize(region.Left, region.Width,
                                   preferredRegion?.Left, preferredRegion?.Width,
                                   minimumDimensionSizeX,
                                   out x, out w, enforceMinimum);

      int y, h;
      MaintainMinimumDimensionSize(region.Top, region.Height,
                                   preferredRegion?.Top, preferredRegion?.Height,
                                   minimumDimensionSizeY,
                                   out y, out h, enforceMinimum);

      int z, d;
      MaintainMinimumDimensionSize(region.Front, region.Depth,
                                   preferredRegion?.Front, preferredRegion?.Depth,
                                   minimumDimensionSizeZ,
                                   out z, out d, enforceMinimum);

      return new ImageRegion(x, y, z, w, h, d);
    }

    /// <summary>
    /// Moves the minimum of the region along which enforce the 
    /// minimum dimensions if necessary.
    /// </summary>
    private static void MaintainMinimumDimensionSize(
      int currentMin, int currentSize,
      int? preferredMin, int? preferredSize, 
      int minimumDimensionSize,
      out int newMin, out int newSize,
      bool enforceMinimum = false)
    {
      newMin = currentMin;
      newSize = currentSize;

      // An axis of length 1, such as the depth of a single plane, keeps its length unless
      // enforceMinimum is set.
      if(!enforceMinimum && newSize == 1)
      {// keep 2.5D regions
        return;
      }

      if (newSize >= minimumDimensionSize)
      {// nothing to do
        return;
      }

      if(preferredMin != null)
      {
        // If the preferred span is no longer than the minimum, the whole preferred span is used.
        // For example, a minimum of 10 with a preferred size of 8 gives a size of 8.
        if(minimumDimensionSize >= preferredSize.Value)
        {
          newMin = preferredMin.Value;
          newSize = preferredSize.Value;
        }
        else
        {
          // preferredMin =======================
          //  max - min < minimumDimensionSize
          // ==> 2 * (max - min - underSize) > max  - min 
          // ==> underSize > (max - min) / 2
          int underSize = (minimumDimensionSize - newSize) / 2;
          // underSize is half the missing length. Example: min 5, size 4, minimum 10, preferred
          // 0..99 gives underSize 3. Neither edge is closer than 3, so the new span is 2..11. With
          // min 1 instead, 1-0 < 3, so the span is pinned to 0..9.
          if(newMin - preferredMin.Value < underSize)
          {
            newMin = preferredMin.Value;
          }
          else if((preferredMin.Value + preferredSize.Value) - (newMin + newSize) < underSize)
          {
            // When the region is near the preferred end, the grown span is aligned to finish
            // exactly at the preferred end.
            newMin = preferredMin.Value + preferredSize.Value - minimumDimensionSize;
          }
          else
          {
            newMin -= underSize;
          }
          newSize = minimumDimensionSize;
          return;
        }
      }

      // Growth is split evenly, and integer division puts any odd extra on the high side. Example:
      // size 3 with minimum 8 gives a difference of 5; the start moves down 2 and the end moves up
      // 3. The start can become negative here.
      newMin -= (minimumDimensionSize - newSize) / 2;
      newSize = minimumDimensionSize;
    }

    #region GetBounds
    public static BlockBounds GetBounds(this ImageRegion region, int frame, ChannelIdentifier channel, Extent extent)
    {
      return GetBounds(region, frame, channel, extent.PixelSize);
    }
    public static BlockBounds GetBounds(this ImageRegion region, int frame, ChannelIdentifier channel, VoxelStorage storage)
    {
      return GetBounds(region, frame, channel, storage.Extent.PixelSize);
    }

    public static BlockBounds GetBounds(this ImageRegion region, int frame, ChannelIdentifier channel,
      ImageAbstraction.PixelSize pixelSize)
    {
      // Right, Bottom and Back of the ImageRegion are copied into X2, Y2 and Z2 as given.
      return new BlockBounds
      {
        X1 = region.Left,
        X2 = region.Right,
        Y1 = region.Top,
        Y2 = region.Bottom,
        Z1 = region.Front,
        Z2 = region.Back,
        T = frame,

        PixelSizeX = pixelSize.X,
        PixelSizeY = pixelSize.Y,
        PixelSizeZ = pixelSize.Z,
        
      };
    }

    public static BlockBounds GetBounds(Rectangle region, int plane, int frame, ChannelIdentifier channel, Extent extent)
    {
      // System.Drawing's Rectangle.Right and Bottom are X+Width and Y+Height, one past the last
      // pixel, so 1 is subtracted. The block covers exactly one plane.
      return new BlockBounds
      {
        X1 = region.Left,
        X2 = region.Right - 1,
        Y1 = region.Top,
        Y2 = region.Bottom - 1,
        Z1 = plane,
        Z2 = plane,
        T = frame,

        PixelSizeX = extent.PixelSize.X,
        PixelSizeY = extent.PixelSize.Y,
        PixelSizeZ = extent.PixelSize.Z
      };
    }

    public static PixelSize PixelSize(this BlockBounds bounds)
    {
      // Rebuilds a PixelSize from the three per-axis sizes stored in the bounds.
      return new PixelSize(bounds.PixelSizeX, bounds.PixelSizeY, bounds.PixelSizeZ);
    }

    #endregion
  }
}
