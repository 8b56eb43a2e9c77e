/*
 * Removes objects that lie too much along the border of the working extent, counting their voxels
 * on the four outer edge lines of the cropped bounds across all planes. An object is kept while
 * that count stays within 0.3 times the edge-voxel count of a box the size of the extent. Rejected
 * objects reach filteredOutput only in preview mode with RemoveFilteredOutput switched off.
 */
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

using System.Collections.Generic;

namespace calnera.analysis.segmentation.filters
{
    public class BorderFilter : ObjectFilter
    {
        /// <summary>
        /// Defaults to true, which discards rejected objects even while a preview is being
        /// calculated.
        /// </summary>
        public bool RemoveFilteredOutput { get; set; } = true;

        public override double RequiredWorkAmount(Extent extent, int step = 0)
        {
            return RegionMaskWorkingComplexity;
        }

        public override OperationResult Process(SegmentationInput request, Extent workingExtent, int frame, List<RegionMask3D> input, out List<RegionMask3D> output, out List<RegionMask3D> filteredOutput, IProgressMonitor monitor)
        {
            output = [];
            filteredOutput = [];

            monitor.BeginTask("filtering objects", input.Count);

            const double StripeHeightFactor = 0.3;

            // The budget is 0.3 × SizeZ × perimeter; for a 100 × 200 × 10 extent that is 0.3 × 10
            // × 600 = 1800 voxels.
            double maxVoxelNumber = StripeHeightFactor * workingExtent.CroppedBounds.SizeZ * 2 * (workingExtent.CroppedBounds.SizeX + workingExtent.CroppedBounds.SizeY);

            // The four stripes are one-pixel lines: the first two are columns X1 and X2 spanning
            // Y1 to Y2, and the last two are rows Y1 and Y2 spanning X1 to X2, so each corner
            // pixel is counted in two stripes.
            RegionMask topStripe = new RectangleRegionMask(new Bounds2D() { X1 = workingExtent.CroppedBounds.X1, X2 = workingExtent.CroppedBounds.X1, Y1 = workingExtent.CroppedBounds.Y1, Y2 = workingExtent.CroppedBounds.Y2 });
            RegionMask bottomStripe = new RectangleRegionMask(new Bounds2D() { X1 = workingExtent.CroppedBounds.X2, X2 = workingExtent.CroppedBounds.X2, Y1 = workingExtent.CroppedBounds.Y1, Y2 = workingExtent.CroppedBounds.Y2 });
            RegionMask leftStripe = new RectangleRegionMask(new Bounds2D() { X1 = workingExtent.CroppedBounds.X1, X2 = workingExtent.CroppedBounds.X2, Y1 = workingExtent.CroppedBounds.Y1, Y2 = workingExtent.CroppedBounds.Y1 });
            RegionMask rightStripe = new RectangleRegionMask(new Bounds2D() { X1 = workingExtent.CroppedBounds.X1, X2 = workingExtent.CroppedBounds.X2, Y1 = workingExtent.CroppedBounds.Y2, Y2 = workingExtent.CroppedBounds.Y2 });

            foreach (var mask in input)
            {
                long voxelCount = 0;
                // Every plane is intersected with the same 2D stripes, and summing stops early
                // once the budget is exceeded, since the total can only grow.
                foreach (var item in mask.RegionMasks)
                {
                    voxelCount += RegionMaskOperations.Intersection(item.Value, topStripe).GetVoxelCount();

                    voxelCount += RegionMaskOperations.Intersection(item.Value, bottomStripe).GetVoxelCount();

                    voxelCount += RegionMaskOperations.Intersection(item.Value, leftStripe).GetVoxelCount();

                    voxelCount += RegionMaskOperations.Intersection(item.Value, rightStripe).GetVoxelCount();

                    if (voxelCount > maxVoxelNumber)
                    {
                        break;
                    }
                }
                if (voxelCount <= maxVoxelNumber)
                {
                    output.Add(mask);
                }
                else
                {
                    if (request.CalculatePreview && !RemoveFilteredOutput)
                        filteredOutput.Add(mask);
                }

                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }
                monitor.Worked();
            }

            monitor.Done();
            return OperationResult.Ok();
        }
    }
}
