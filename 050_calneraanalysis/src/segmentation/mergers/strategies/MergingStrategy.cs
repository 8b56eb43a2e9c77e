/*
 * Merges the objects of two adjacent blocks into one list. Objects whose bounding boxes reach into
 * the intersection region become border candidates. DetermineMerges searches an octree of the
 * second block's candidates for each first-block candidate and records overlapping, validated
 * pairs in a MergeMap. The result holds every non-border object, each merged object, and the
 * border objects that found no partner; these are cropped to per-block bounds when the calculator
 * requires cropping. MergeBlocks returns null on cancellation, while DetermineMerges returns its
 * partial map.
 */
using calnera.analysis.core;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.segmentation.mergers.validators;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.segmentation.utils;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using calnera.objectstore.regionmask;
using System.Collections.Generic;
using System.Linq;

namespace calnera.analysis.segmentation.mergers.strategies
{
    public class MergingStrategy
    {
        public List<RegionMask3D> MergeBlocks(SegmentationBlock block1, SegmentationBlock block2, OverlapType overlapType, ImageRegion intersectionRegion, OverlapCalculator overlapper, MergingValidator validator, System.Func<RegionMask3D, RegionMask3D, object> aggregateFunc, ICancelMonitor monitor)
        {
            var border1 = new System.Collections.Generic.HashSet<RegionMask3D>(ExtractBorderObjects(block1.Objects, intersectionRegion));
            var border2 = new System.Collections.Generic.HashSet<RegionMask3D>(ExtractBorderObjects(block2.Objects, intersectionRegion));
            if (monitor.IsCanceled) return null;
            // Cropping bounds come from each block's region and border-free region along the merge
            // axis; the final flag is true for the first block and false for the second.
            var croppingRegion1 = ObjectBoundUtils.GetCroppingBounds(block1.Region, block1.RegionWithoutBorder, overlapType.IsXAxis(), overlapType.IsYAxis(), overlapType.IsZAxis(), true);
            var croppingRegion2 = ObjectBoundUtils.GetCroppingBounds(block2.Region, block2.RegionWithoutBorder, overlapType.IsXAxis(), overlapType.IsYAxis(), overlapType.IsZAxis(), false);
            var merges = DetermineMerges(border1, border2, croppingRegion1, croppingRegion2, overlapType, intersectionRegion, overlapper, validator, aggregateFunc, monitor);
            if (monitor.IsCanceled) return null;
            // Objects away from the border pass through unchanged; the HashSet drops duplicates.
            var targetMask = new System.Collections.Generic.HashSet<RegionMask3D>(block1.Objects.Where(mask => !border1.Contains(mask)).Union(block2.Objects.Where(mask => !border2.Contains(mask))));
            if (monitor.IsCanceled) return null;
            // Removing each merged source mask from its border set leaves only unmatched border
            // objects there. A mask not found in border1 is removed from border2.
            foreach (var merge in merges.MergedSets)
            {
                foreach (var mask in merge.Key)
                {
                    if (border1.Contains(mask)) border1.Remove(mask); else border2.Remove(mask);
                }
                targetMask.Add(merge.Value);
                if (monitor.IsCanceled) return null;
            }
            if (overlapper.CroppingRequired)
            {
                foreach (var target in border1)
                {
                    // Cropping yields a separate mask, so the original tag is copied onto it.
                    var cropped = RegionMaskOperations3D.Crop(target, croppingRegion1);
                    cropped.Tag = target.Tag;
                    targetMask.Add(cropped); // crop unmerged minimal objects to the expanded border-region
                    if (monitor.IsCanceled) return null;
                }
                foreach (var target in border2)
                {
                    var cropped = RegionMaskOperations3D.Crop(target, croppingRegion2);
                    cropped.Tag = target.Tag;
                    targetMask.Add(cropped); // crop unmerged minimal objects to the expanded border-region
                    if (monitor.IsCanceled) return null;
                }
            }
            else
            {
                targetMask.UnionWith(border1); // unmerged minimal objects can be left untouched
                targetMask.UnionWith(border2); // unmerged minimal objects can be left untouched
            }

            return targetMask.ToList();
        }

        /// <summary>
        /// When validation is needed, masks rejected by ApplicableForMerging are left out of both
        /// the octree and the outer loop, so they never merge. Candidates come from octree nodes
        /// within range 1.8 of each first mask. A pair merges when the calculator reports overlap
        /// and, under validation, the map accepts the pair.
        /// </summary>
        public virtual MergeMap DetermineMerges(System.Collections.Generic.HashSet<RegionMask3D> masks1, System.Collections.Generic.HashSet<RegionMask3D> masks2, GeometryBounds croppingRegion1, GeometryBounds croppingRegion2, OverlapType overlapType, ImageRegion intersectionRegion, OverlapCalculator overlapper, MergingValidator validator, System.Func<RegionMask3D, RegionMask3D, object> aggregateFunc, ICancelMonitor monitor)
        {
            var validationRequired = overlapper.ValidationRequired || validator.ValidationMandatory;
            var octree = calnera.objectstore.math.RegionMask3DOctreeCreator.CreateOctree(
                masks2.Where(mask => !validationRequired || validator.ApplicableForMerging(mask)));
            var mergeMap = new MergeMap();
            foreach (var mask1 in masks1)
            {
                if (validationRequired && !validator.ApplicableForMerging(mask1)) continue;
                if (monitor.IsCanceled) return mergeMap;
                var candidates = from node in octree.GetNodesInRange(mask1, 1.8, true)
                                 from mask2 in node.Objects
                                 select mask2;
                foreach (var mask2 in candidates)
                {
                    if (overlapper.Overlap(mask1, mask2, overlapType, intersectionRegion) && (!validationRequired || mergeMap.IsMergeValid(mask1, mask2, validator)))
                        mergeMap.Merge(mask1, mask2, aggregateFunc, croppingRegion1, croppingRegion2);
                    if (monitor.IsCanceled) return mergeMap;
                }
            }
            return mergeMap;
        }

        /// <summary>
        /// Inclusive bounding-box test on all three axes: with region Left 100 and Right 101, an
        /// object spanning X 90 to 100 counts as a border object.
        /// </summary>
        protected List<RegionMask3D> ExtractBorderObjects(List<RegionMask3D> objects, ImageRegion region)
        {
            List<RegionMask3D> border = [];
            foreach (var obj in objects)
            {
                if (obj.X2 >= region.Left && obj.Y2 >= region.Top && obj.Z2 >= region.Front
                    && obj.Y1 <= region.Bottom && obj.X1 <= region.Right && obj.Z1 <= region.Back)
                    border.Add(obj);
            }
            return border;
        }
    }
}
