/*
 * Compares two sets of traces. It rasterises each trace into a 3D region mask with one shared
 * builder, merges each set into a single mask, and reports the voxel counts of both masks and of
 * their intersection.
 */
using System.Linq;
using System.Diagnostics;

using calnera.ImageAbstraction;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.commands.trace
{
    public class TraceComparer
    {
        public static TraceComparisonResult CompareTraces(PixelSize pixelSize, TraceObject[] traces1, TraceObject[] traces2)
        {
            double[] asPixelSize = new double[] { pixelSize.X, pixelSize.Y, pixelSize.Z };
            var maskBuilder = new objectstore.regionmask.TraceRegionMaskBuilder(asPixelSize, 0, 0, 0, 1, 1, 1);

            var result = new TraceComparisonResult();

            // Each trace is merged into the running union, so voxels covered by several traces of
            // one set are counted once in Volume1.
            RegionMask3D mask1 = new RegionMask3D();
            foreach (var trace in traces1)
            {
                mask1 = RegionMaskOperations3D.Union(mask1, maskBuilder.GetRegionMask(trace.Layout.Trace));
            }

            RegionMask3D mask2 = new RegionMask3D();
            foreach (var trace in traces2)
            {
                mask2 = RegionMaskOperations3D.Union(mask2, maskBuilder.GetRegionMask(trace.Layout.Trace));
            }

            RegionMask3D intersection = RegionMaskOperations3D.Intersection(mask1, mask2);

            result.Volume1 = mask1.GetVoxelCount();
            result.Volume2 = mask2.GetVoxelCount();
            result.VolumeIntersection = intersection.GetVoxelCount();

            return result;
        }
    }
}
