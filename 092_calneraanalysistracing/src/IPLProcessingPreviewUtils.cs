/*
 * Copies image pixels into preview result arrays and turns tracing seeds into ellipsoid
 * region-mask segment objects for a trace publisher. `WriteIntoPreviewBlock` reads the source one
 * z slice at a time into one reused native buffer. It copies the overlap of the preview's cropped
 * bounds and the requested bounds into the float array, using `GetIndex` to locate pixels.
 * `WriteSeedsIntoPreviewBlock` builds one object per seed in parallel through
 * `WriteSeedsIntoPreviewBlockCore` and publishes the non-null ones in a single `Process` call.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.analysis.segmentation.publishers;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
// using calnera.objectstore.StoreEvents; // a namespace this code base lacks; nothing of it is used
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Point3DF = calnera.analysis.core.Point3DF;
using PixelType = calnera.ImageAbstraction.PixelType;
using calnera.analysis.segmentation;

namespace calnera.analysis.tracing
{
  public static class IPLProcessingPreviewUtils
  {
    public static void WriteIntoPreviewBlock(PreviewResult result,
      ChannelIdentifier channel,
      PreviewLayerDescription previewLayer,
      Bounds4D bounds,
      PixelType pixelType,
      ipl.Image source,
      Point3DF borderOffset,
      CancellationToken monitor)
    {
      float[,,] resultData;
      // Returns without writing when the preview holds no array for this channel and layer.
      if (!result.TryGetData(channel, previewLayer.Id, out resultData))
      {
        return;
      }

      if (monitor.IsCancellationRequested)
        return;

      using (var buffer = ImageBuffer.CreateNative(pixelType, source.Width, source.Height, source.Depth, 1))
      {
        buffer.Allocate();

        // Reads component 0 of each buffer pixel as `pixelType`, so any pixel type can be stored
        // as float.
        var accessor = NativePixelDataAccessor.CreateAccessor(pixelType, PixelDataAccess.Component, 0);
        accessor.Init(buffer.DataPtr);

        // z runs over the intersection of the preview's cropped bounds and `bounds`. `rZ` indexes
        // the result array, and `zZ` is the slice inside `bounds`, shifted by `borderOffset.Z`
        // into the source.
        for (var z = Math.Max(result.Extent.CroppedBounds.Z1, bounds.Z1); z <= Math.Min(result.Extent.CroppedBounds.Z2, bounds.Z2); z++)
        {
          var rZ = z - result.Extent.CroppedBounds.Z1;
          var zZ = z - bounds.Z1;
          // Skips slices whose shifted z lies outside the source, or whose x/y region lies wholly
          // outside it. For example, with `bounds.Z1` 10, `borderOffset.Z` 2 and z 12, source
          // slice 4 is read.
          if (zZ + (int)borderOffset.Z >= source.Depth || zZ + (int)borderOffset.Z < 0 ||
              (int)borderOffset.Y >= source.Height || (int)borderOffset.Y + bounds.SizeY < 0 ||
              (int)borderOffset.X >= source.Width || (int)borderOffset.X + bounds.SizeX < 0)
            continue;

          // Reads a `SizeX` by `SizeY` region from the buffer start, so rows are `bounds.SizeX`
          // wide, matching `GetIndex`.
          source.ReadRaw(0, (int)borderOffset.X, (int)borderOffset.Y, (int)borderOffset.Z + zZ,
            bounds.SizeX, bounds.SizeY, 1, buffer.DataPtr);

          for (var y = Math.Max(result.Extent.CroppedBounds.Y1, bounds.Y1); y <= Math.Min(result.Extent.CroppedBounds.Y2, bounds.Y2); y++)
          {
            var rY = y - result.Extent.CroppedBounds.Y1;
            for (var x = Math.Max(result.Extent.CroppedBounds.X1, bounds.X1); x <= Math.Min(result.Extent.CroppedBounds.X2, bounds.X2); x++)
            {
              var rX = x - result.Extent.CroppedBounds.X1;
              // Result indices are relative to the preview's cropped origin; buffer indices are
              // relative to `bounds`.
              resultData[rX, rY, rZ] = (float)accessor.GetValue(GetIndex(x, y, bounds));
            }
          }
        }
      }
    }

    public static void WriteSeedsIntoPreviewBlock(TracingInput input, ITracePublisher publisher,
      Extent targetExtent, Point3DF zoom, Point3DF sourceOffset, Point3DF targetOffset, Seed[] seeds,
      float minSize, double radiusCorrectionFactor, CancellationToken monitor)
    {
      if (monitor.IsCancellationRequested)
        return;

      var seedObjects = new StorageObject[seeds.Length];

      // Each iteration writes only its own slot `i`, so objects keep the seed order without
      // locking.
      Parallel.For(0, seeds.Length, i =>
      {
        var seed = seeds[i];
        var position = seed.P;
        seedObjects[i] = WriteSeedsIntoPreviewBlockCore(input, position, seed.Sigma, sourceOffset,
      targetOffset, zoom, targetExtent, minSize, radiusCorrectionFactor);
      });

      // Seeds whose object falls outside the preview's z range come back null and are dropped. The
      // publisher gets an empty second list.
      publisher.Process(seedObjects.Where(o => o != null).ToList(), new List<StorageObject>(),
        input.OutputObjectStorage, new NullProgressMonitor(monitor));
    }

    /// <summary>
    /// Builds one seed's ellipsoid. `rx` is `max(minSize, sigma)` times the correction factor, and
    /// `ry` and `rz` scale it by pixel-size ratios so the shape is round in physical units. For
    /// example, `minSize` 2, sigma 1.5 and factor 1.5 give `rx` 3; with pixel size X 0.5 and Z 2,
    /// `rz` is 0.75.
    /// </summary>
    private static StorageObject WriteSeedsIntoPreviewBlockCore(SegmentationInput input, Float3 pos, float seedSigma,
      Point3DF sourceOffset, Point3DF targetOffset, Point3DF zoom, Extent targetExtent, float minSize,
      double radiusCorrectionFactor)
    {
      double rx = Math.Max(minSize, seedSigma) * radiusCorrectionFactor;
      double ry = rx * targetExtent.PixelSize.X / targetExtent.PixelSize.Y;
      double rz = rx * targetExtent.PixelSize.X / targetExtent.PixelSize.Z;

      var segmentObject = new SegmentObject();
      // Voxel-data path: one 2D ellipse mask from the seed's bounding box, zoomed into target x/y
      // and repeated on each target slice `z1`..`z2`.
      if (input.StorePreviewVoxelData)
      {
        var l = (int)Math.Floor(pos.X - rx);
        var u = (int)Math.Ceiling(pos.X + rx);
        var t = (int)Math.Floor(pos.Y - ry);
        var b = (int)Math.Ceiling(pos.Y + ry);

        var f = (int)Math.Floor(pos.Z - rz);
        var c = (int)Math.Ceiling(pos.Z + rz);

        var mask = EllipseRegionMaskBuilder.GetRegionMask(new Bounds2D(l, t, u, b));

        // The floored lower and ceiled upper z ends are mapped separately, with `true` passed for
        // the lower end and `false` for the upper.
        int z1 = RegionMaskOperations.Zoom(f, (int)sourceOffset.Z, (int)targetOffset.Z, zoom.Z, true);
        int z2 = RegionMaskOperations.Zoom(c, (int)sourceOffset.Z, (int)targetOffset.Z, zoom.Z, false);

        // early exit
        if (z2 < input.PreviewResult.Extent.CroppedBounds.Z1
          || input.PreviewResult.Extent.CroppedBounds.Z2 < z1)
          return null;

        mask = RegionMaskOperations.Zoom(mask,
          (int)sourceOffset.X, (int)sourceOffset.Y,
          (int)targetOffset.X, (int)targetOffset.Y,
          zoom.X, zoom.Y);

        // `Math.Max(0, …)` keeps the count non-negative when `z2` < `z1`, giving no geometries.
        segmentObject.Geometries = Enumerable.Range(z1, Math.Max(0, z2 - z1 + 1))
          .Select(z => new RegionMaskGeometry(mask, z))
          .ToArray();
        return segmentObject;
      }

      // Maps the centre with `(p - sourceOffset) * zoom + targetOffset`. For example, x 10, source
      // offset 4, zoom 0.5 and target offset 0 give `cX` 3.
      var cX = (pos.X - sourceOffset.X) * zoom.X + targetOffset.X;
      var cY = (pos.Y - sourceOffset.Y) * zoom.Y + targetOffset.Y;
      var cZ = (pos.Z - sourceOffset.Z) * zoom.Z + targetOffset.Z;

      rx = rx * zoom.X;
      ry = ry * zoom.Y;
      rz = rz * zoom.Z;

      var resultRm3d = RegionMaskCreator.CreateEllipsoid(cX, cY, cZ, rx, ry, rz);

      // Each z slice of the 3D ellipsoid becomes one geometry keyed by that z.
      segmentObject.Geometries = resultRm3d.RegionMasks
        .Select(kvp => new RegionMaskGeometry(kvp.Value, kvp.Key))
        .ToArray();

      return segmentObject;
    }

    /// <summary>
    /// Row-major offset inside `bounds`. For example, with `X1` 5, `Y1` 3 and `SizeX` 10, pixel
    /// (7,4) gives 1*10+2 = 12.
    /// </summary>
    private static int GetIndex(int x, int y, Bounds4D bounds)
    {
      return (y - bounds.Y1) * bounds.SizeX + x - bounds.X1;
    }
  }
}
