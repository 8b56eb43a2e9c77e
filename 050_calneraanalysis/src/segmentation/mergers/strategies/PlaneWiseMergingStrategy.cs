/*
 * Merges region masks across a stack of planes by touching-Z overlap. For each pair of consecutive
 * planes, the current plane's masks go into an octree and each applicable mask of the previous
 * plane queries it for nearby masks. Every pair with a positive score is pushed onto a priority
 * queue weighted by that score. Only after all planes are scanned is the queue drained into a
 * MergeMap, so merge decisions follow the queue's order, not plane order. A fired cancellation
 * check returns null instead of a partial list.
 */
using calnera.analysis.core;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.segmentation.mergers.strategies;
using calnera.analysis.segmentation.mergers.validators;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.segmentation.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;
using System.Linq;

namespace calnera.analysis.segmentation.mergers.strategies
{
    public class PlaneWiseMergingStrategy
    {
        public virtual System.Collections.Generic.List<RegionMask3D> MergePlanes(SegmentationBlock[] planes, OverlapType overlapType, OverlapCalculator overlapper, MergingValidator validator, System.Func<RegionMask3D, RegionMask3D, object> aggregateFunc, ICancelMonitor monitor)
        {
            // planes must hold at least one block; its request also supplies the working region
            // used for every pair.
            var previousPlane = planes[0];
            // Starts with every mask as unmerged. Masks are removed once they join a merge, and
            // the merged results are added at the end.
            var mergedMasks = new System.Collections.Generic.HashSet<RegionMask3D>(previousPlane.Objects);
            ImageRegion workingRegion = previousPlane.Request.Input.WorkingExtent.ToImageRegion();
            bool validationRequired = overlapper.ValidationRequired || validator.ValidationMandatory;
            var queue = new PriorityQueue<RegionMask3D, RegionMask3D>();
            var mergeMap = new MergeMap();
            for (int i = 1; i < planes.Length; i++)
            {
                var plane = planes[i];

                // Masks failing validation are left out of the octree but are still added to the
                // result set below.
                OctreeNode<RegionMask3D> octree = RegionMask3DOctreeCreator.CreateOctree(plane.Objects.Where(mask => !validationRequired || validator.ApplicableForMerging(mask)));

                foreach (var regionMask in plane.Objects)
                {
                    mergedMasks.Add(regionMask);
                }
                if (monitor.IsCanceled) { return null; }
                foreach (var mask in previousPlane.Objects)
                {
                    if (!validationRequired || validator.ApplicableForMerging(mask))
                    {
                        var overlappingMasks = octree.GetNodesInRange(mask, 1.8, true).SelectMany(node => node.Objects);
                        foreach (var overlappingMask in overlappingMasks)
                        {
                            double overlapping = overlapper.NumericOverlap(mask, overlappingMask, OverlapType.TouchingZAxis, workingRegion);
                            if (overlapping > 0)
                            {
                                queue.Push(mask, overlappingMask, overlapping);
                            }
                            if (monitor.IsCanceled) { return null; }
                        }
                    }
                }
                previousPlane = plane;
            }

            while (!queue.IsEmpty)
            {
                if (monitor.IsCanceled) { return null; }
                var tuple = queue.Pop();
                // A pair the map rejects is skipped, and both masks stay in the result unless
                // another accepted merge removes them.
                if (!validationRequired || mergeMap.IsMergeValid(tuple.Item1, tuple.Item2, validator))
                {
                    mergedMasks.Remove(tuple.Item1);
                    mergedMasks.Remove(tuple.Item2);
                    mergeMap.Merge(tuple.Item1, tuple.Item2, aggregateFunc, null, null);
                }
            }

            foreach (var merge in mergeMap.Merges)
            {
                mergedMasks.Add(merge);
            }

            return mergedMasks.ToList();
        }
    }
}
