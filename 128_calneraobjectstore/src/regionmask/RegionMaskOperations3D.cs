/*
 * Provides set operations, comparison, morphology, component labelling, splitting, zooming and
 * buffer filling for 3D masks that are stacks of 2D region masks indexed by z plane. Most methods
 * walk a z range, hand each plane to the matching RegionMaskOperations method, and write the
 * result back with Set, so 3D behaviour is built from 2D results plus rules for how planes
 * combine. PerformModification is the entry point that maps a settings object onto erosion,
 * dilation, opening, closing, inclusion filling or extraction, or skeletonization. Connected
 * components are grown plane by plane, matching each plane's 2D pieces against components still
 * open from the plane below through an octree and a MergeMap. The class keeps no state, but
 * several methods hand back an input mask itself rather than a new one, and cancellation is polled
 * between steps, giving either a partial result or an empty one.
 */
using calnera.objectstore.geometry;
using calnera.objectstore.math;
using Point2D = calnera.objectstore.math.Point2D;
using Point3D = calnera.objectstore.math.Point3D;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace calnera.objectstore.regionmask
{
    public static class RegionMaskOperations3D
    {
        #region ModifyObject

        /// <summary>
        /// Reads the segment's region mask and passes it to the mask-based overload. If
        /// cancellation is already requested once the mask has been read, an empty array comes back
        /// and no modification runs.
        /// </summary>
        public static RegionMask3D[] PerformModification(StorageObject segment, AdvancedObjectModificationSettings settings, System.Threading.CancellationToken token)
        {
            RegionMask3D mask;
            mask = segment.GetRegionMask();

            if (token.IsCancellationRequested)
            {
                return new RegionMask3D[0];
            }

            return PerformModification(mask, settings, token);
        }

        /// <summary>
        /// Chooses the operation from settings.Modification and always returns an array, since some
        /// operations yield several pieces. When PerformPlaneWise is set, the z step count passed
        /// to the morphology methods becomes 0, so those methods work on each plane alone. Any
        /// other enum value throws NotImplementedException.
        /// </summary>
        public static RegionMask3D[] PerformModification(this RegionMask3D regionMask, AdvancedObjectModificationSettings settings, System.Threading.CancellationToken token)
        {
            RegionMask3D[] resultMasks;

            switch (settings.Modification)
            {
                case AdvancedObjectModification.Erosion:
                    // Erosion can cut a mask into separate parts, so its result is split into 3D
                    // connected components with full connectivity in both XY and Z, and each part
                    // becomes its own array entry.
                    resultMasks = ExtractConnectedComponents(Erosion(regionMask, settings.StepsX, settings.StepsY, settings.PerformPlaneWise ? 0 : settings.StepsZ, settings.Shape, token), true, token);
                    break;
                case AdvancedObjectModification.Dilation:
                    // The dilated mask is returned as a single entry without being split into
                    // components.
                    resultMasks = new RegionMask3D[] { Dilation(regionMask, settings.StepsX, settings.StepsY, settings.PerformPlaneWise ? 0 : settings.StepsZ, settings.Shape, token) };
                    break;
                case AdvancedObjectModification.Opening:
                    // Opening starts with an erosion, so its result is split into
                    // full-connectivity components in the same way as plain erosion.
                    resultMasks = ExtractConnectedComponents(Opening(regionMask, settings.StepsX, settings.StepsY, settings.PerformPlaneWise ? 0 : settings.StepsZ, settings.Shape, token), true, token);
                    break;
                case AdvancedObjectModification.Closing:
                    resultMasks = new RegionMask3D[] { Closing(regionMask, settings.StepsX, settings.StepsY, settings.PerformPlaneWise ? 0 : settings.StepsZ, settings.Shape, token) };
                    break;
                case AdvancedObjectModification.FillInclusions:
                    // PerformPlaneWise is passed as the in2D flag, so holes are filled either one
                    // plane at a time or as 3D cavities. The minimum and maximum inclusion sizes
                    // pass through unchanged.
                    resultMasks = new RegionMask3D[] { FillInclusions(regionMask, settings.MinimumInclusionSize, settings.MaximumInclusionSize, settings.PerformPlaneWise, token) };
                    break;
                case AdvancedObjectModification.ExtractInclusions:
                    // extract inclusions
                    resultMasks = GetInclusions(regionMask, settings.MinimumInclusionSize, settings.MaximumInclusionSize, settings.PerformPlaneWise, token);
                    break;
                case AdvancedObjectModification.Skeleton:
                    // The skeleton comes back as one mask. Its shape depends only on SkeletonType,
                    // not on the step or element settings.
                    resultMasks = new RegionMask3D[] { RegionMaskSkeletonizer.ExtractSkeleton(regionMask, settings.SkeletonType, token) };
                    break;
                default:
                    throw new System.NotImplementedException("Unknown modification " + settings.Modification.ToString());
            }

            // Any cancellation during the operation throws away the whole result, including
            // partial masks that the inner methods return when cancelled. A caller therefore gets
            // either a complete result or an empty array.
            if (token.IsCancellationRequested)
            {
                return Array.Empty<RegionMask3D>();
            }
            return resultMasks;
        }

        #endregion ModifyObject

        #region Operations

        /// <summary>
        /// Compares only the six bounding coordinates, not the voxels. Two masks with the same box
        /// but different content still return true here.
        /// </summary>
        public static bool AreEqualInBounds(RegionMask3D mask1, RegionMask3D mask2)
        {
            if (mask1.X1 != mask2.X1)
            {
                return false;
            }

            if (mask1.X2 != mask2.X2)
            {
                return false;
            }

            if (mask1.Y1 != mask2.Y1)
            {
                return false;
            }

            if (mask1.Y2 != mask2.Y2)
            {
                return false;
            }

            if (mask1.Z1 != mask2.Z1)
            {
                return false;
            }

            if (mask1.Z2 != mask2.Z2)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null on either side gives false, even when both are null. Two empty masks count as equal
        /// whatever their stored bounds. Otherwise the boxes must match exactly, and then every
        /// plane is compared with the 2D equality. Because the boxes are equal, walking maskA's z
        /// range covers every plane of both masks.
        /// </summary>
        public static bool AreEqual(RegionMask3D maskA, RegionMask3D maskB)
        {
            if (maskA == null || maskB == null)
            {
                return false;
            }

            if (maskA.IsEmpty)
            {
                return maskB.IsEmpty;
            }
            if (maskB.IsEmpty)
            {
                return false;
            }

            if (!AreEqualInBounds(maskA, maskB))
            {
                return false;
            }

            for (int z = maskA.Z1; z <= maskA.Z2; z++)
            {
                if (!RegionMaskOperations.AreEqual(maskA.GetRegionMask(z), maskB.GetRegionMask(z)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Project down the 3D mask in the z dimension
        /// </summary>
        /// <param name="mask3D">3D mask to be projected</param>
        /// <returns>Projected 2D mask</returns>
        public static RegionMask ZProjection(RegionMask3D mask3D)
        {
            // Unions every stored plane into one 2D mask, so the result holds each XY position
            // that is set in at least one plane, whatever its z.
            return RegionMaskOperations.Union(mask3D.RegionMasks.Select(pair => pair.Value));
        }

        /// <summary>
        /// Compute union of two 3D masks
        /// </summary>
        /// <param name="maskA">first 3D mask</param>
        /// <param name="maskB">second 3D mask</param>
        /// <returns>union of masks</returns>
        public static RegionMask3D Union(this RegionMask3D maskA, RegionMask3D maskB)
        {
            // When one operand is empty, the other operand's own instance is returned, not a new
            // mask. Otherwise both masks are asked for every plane in the combined z range,
            // including planes outside one mask's own range, and the per-plane unions are stored
            // in a new mask.
            if (maskA.IsEmpty)
            {
                return maskB;
            }
            if (maskB.IsEmpty)
            {
                return maskA;
            }
            RegionMask3D resultMask = new RegionMask3D();
            int startZ = Math.Min(maskA.Z1, maskB.Z1);
            int endZ = Math.Max(maskA.Z2, maskB.Z2);
            for (int z = startZ; z <= endZ; z++)
            {
                resultMask.Set(RegionMaskOperations.Union(maskA.GetRegionMask(z), maskB.GetRegionMask(z)), z);
            }
            return resultMask;
        }

        /// <summary>
        /// Builds one new mask by folding each input into it, touching only that input's own z
        /// range. An empty sequence gives a new empty mask. Cancellation is checked after each
        /// input, and the union gathered so far is returned.
        /// </summary>
        public static RegionMask3D Union(IEnumerable<RegionMask3D> masks, System.Threading.CancellationToken token)
        {
            RegionMask3D result = new RegionMask3D();

            foreach (var mask in masks)
            {
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    result.Set(RegionMaskOperations.Union(result.GetRegionMask(z), mask.GetRegionMask(z)), z);
                }
                if (token.IsCancellationRequested)
                {
                    return result;
                }
            }
            return result;
        }

        /// <summary>
        /// Changes mask3D in place by merging the 2D mask into plane z. ExtractConnectedComponents,
        /// NearestNeighborZoom and CenteredConcaveDilation use it to build their results one plane
        /// at a time.
        /// </summary>
        public static void Union(this RegionMask3D mask3D, RegionMask mask, int z)
        {
            mask3D.Set(RegionMaskOperations.Union(mask3D.GetRegionMask(z), mask), z);
        }

        /// <summary>
        /// Works on masks that keep several 2D pieces per plane. For each z in the combined range,
        /// every piece from both masks is merged into one 2D mask, which is then split again into
        /// 2D connected components. Pieces from the two inputs that overlap or touch in a plane
        /// come out as a single piece. If one input is empty, the other instance is returned as is.
        /// </summary>
        public static RegionComponentMask3D Union(RegionComponentMask3D maskA, RegionComponentMask3D maskB, bool useFullConnectivity)
        {
            if (maskA.IsEmpty)
            {
                return maskB;
            }
            if (maskB.IsEmpty)
            {
                return maskA;
            }
            RegionComponentMask3D resultMask = new RegionComponentMask3D();
            int startZ = Math.Min(maskA.Z1, maskB.Z1);
            int endZ = Math.Max(maskA.Z2, maskB.Z2);
            for (int z = startZ; z <= endZ; z++)
            {
                RegionMask union = RegionMask.Empty;
                foreach (var mask in maskA.GetRegionMasks(z))
                {
                    union = RegionMaskOperations.Union(union, mask);
                }

                foreach (var mask in maskB.GetRegionMasks(z))
                {
                    union = RegionMaskOperations.Union(union, mask);
                }

                // Re-extraction is needed because the merged plane can join pieces that were
                // separate before. useFullConnectivity selects the 2D neighbourhood used to decide
                // whether pieces touch.
                var newMasks = RegionMaskOperations.ExtractConnectedComponents(union, useFullConnectivity);
                resultMask.AddRange(newMasks, z);
            }
            return resultMask;
        }

        /// <summary>
        /// Places every input in an octree, then for each input removes all stored masks that
        /// overlap it and stores their union in their place. Because a union stays in the octree,
        /// later inputs find it again, so chains merge. For example, with A overlapping B and B
        /// overlapping C, processing A stores A∪B, and processing B finds A∪B and C and stores
        /// A∪B∪C. Cancellation returns an empty array.
        /// </summary>
        public static RegionMask3D[] Merge(IEnumerable<RegionMask3D> masks, System.Threading.CancellationToken token)
        {
            var octree = RegionMask3DOctreeCreator.CreateOctree(masks);

            foreach (var mask in masks)
            {
                List<RegionMask3D> regionsForMerge = new List<RegionMask3D>();
                // Only nodes the octree reports for the mask's region are searched. Overlap is
                // then tested without full connectivity, so masks that only touch diagonally or
                // across planes are not merged.
                var nodesInRange = octree.GetNodesInRange(mask, 0, false);
                foreach (var node in nodesInRange)
                {
                    // The matches are copied with ToArray before anything is removed from the
                    // node, so removal does not change the sequence being read.
                    var regions = node.Objects.Where(obj => Overlap(mask, obj, false)).ToArray();

                    foreach (var r in regions)
                    {
                        node.Node.Objects.Remove(r);
                    }
                    regionsForMerge.AddRange(regions);
                    if (token.IsCancellationRequested)
                    {
                        return Array.Empty<RegionMask3D>();
                    }
                }

                // When only one stored mask overlaps, that instance is put back without building a
                // union.
                var unionMask = regionsForMerge.Count == 1 ? regionsForMerge.First() : Union(regionsForMerge, token);
                if (token.IsCancellationRequested)
                {
                    return Array.Empty<RegionMask3D>();
                }

                octree.Add(unionMask);
            }

            return octree.GetAllObjects().ToArray();
        }

        /// <summary>
        /// Does one merge step for a mask that is not yet in the octree. The list starts with the
        /// mask itself, so the stored union always contains it. If nothing overlaps, the count is 1
        /// and the mask itself is added. The octree is changed in place and nothing is returned.
        /// </summary>
        public static void MergeInto(OctreeNode<RegionMask3D> octree, RegionMask3D mask, System.Threading.CancellationToken token)
        {
            List<RegionMask3D> regionsForMerge = new List<RegionMask3D> { mask };
            var nodesInRange = octree.GetNodesInRange(mask, 0, false);
            foreach (var node in nodesInRange)
            {
                var regions = node.Objects.Where(obj => Overlap(mask, obj, false)).ToArray();

                foreach (var r in regions)
                {
                    node.Node.Objects.Remove(r);
                }
                regionsForMerge.AddRange(regions);
                if (token.IsCancellationRequested)
                {
                    return;
                }
            }

            var unionMask = regionsForMerge.Count == 1 ? regionsForMerge.First() : Union(regionsForMerge, token);
            if (token.IsCancellationRequested)
            {
                return;
            }

            octree.Add(unionMask);
        }

        /// <summary>
        /// Compute difference of two 3D masks
        /// </summary>
        /// <param name="maskFrom">first 3D mask</param>
        /// <param name="maskWhat">second 3D mask</param>
        /// <returns>difference of first and second masks</returns>
        public static RegionMask3D Difference(RegionMask3D maskFrom, RegionMask3D maskWhat)
        {
            // An empty maskWhat returns maskFrom itself. An empty maskFrom returns a new empty
            // mask. Otherwise only maskFrom's z range is walked, because subtraction cannot add
            // voxels in planes where maskFrom has none.
            if (maskWhat.IsEmpty)
            {
                return maskFrom;
            }
            RegionMask3D resultMask = new RegionMask3D();
            if (maskFrom.IsEmpty)
            {
                return resultMask;
            }

            for (int z = maskFrom.Z1; z <= maskFrom.Z2; z++)
            {
                resultMask.Set(RegionMaskOperations.Difference(maskFrom.GetRegionMask(z), maskWhat.GetRegionMask(z)), z, false);
            }
            return resultMask;
        }

        /// <summary>
        /// Compute intersection of two 3D masks
        /// </summary>
        /// <param name="maskA">first 3D mask</param>
        /// <param name="maskB">second 3D mask</param>
        /// <returns>intersection of first and second masks</returns>
        public static RegionMask3D Intersection(RegionMask3D maskA, RegionMask3D maskB)
        {
            // Only the shared z range is walked. If the ranges do not overlap, startZ is greater
            // than endZ and the result stays empty. Planes with an empty intersection are not
            // stored.
            RegionMask3D resultMask = new RegionMask3D();
            if (maskA.IsEmpty || maskB.IsEmpty)
            {
                return resultMask;
            }

            int startZ = Math.Max(maskA.Z1, maskB.Z1);
            int endZ = Math.Min(maskA.Z2, maskB.Z2);
            for (int z = startZ; z <= endZ; z++)
            {
                RegionMask resultMask2D = RegionMaskOperations.Intersection(maskA.GetRegionMask(z), maskB.GetRegionMask(z));
                if (resultMask2D.Count != 0)
                {
                    resultMask.Set(resultMask2D, z, false);
                }
            }
            return resultMask;
        }

        /// <summary>
        /// Calls Overlap with full connectivity switched off, so planes z - 1 and z + 1 of the
        /// second mask are not tested.
        /// </summary>
        public static bool Intersect(RegionMask3D maskA, RegionMask3D maskB)
        {
            return Overlap(maskA, maskB, false);
        }

        /// <summary>
        /// Builds the complement inside bounds. Every plane from bounds.Z1 to bounds.Z2 is inverted
        /// within the 2D box, including planes where the mask has no voxels. For example, a mask in
        /// planes 5..7 inverted over z 4..8 gives a result whose planes 4 and 8 are the complement
        /// of whatever the mask holds there. Each size must be positive, or
        /// ArgumentOutOfRangeException is thrown.
        /// </summary>
        public static RegionMask3D Invert(RegionMask3D mask, GeometryBounds bounds)
        {
            if (bounds.SizeX <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bounds), "SizeX cannot be negative or zero");
            }
            if (bounds.SizeY <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bounds), "SizeY cannot be negative or zero");
            }
            if (bounds.SizeZ <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bounds), "SizeZ cannot be negative or zero");
            }

            RegionMask3D resultMask = new RegionMask3D();

            var boundsIn2D = bounds.Bounds2D;
            for (int z = bounds.Z1; z <= bounds.Z2; z++)
            {
                resultMask.Set(RegionMaskOperations.Invert(mask.GetRegionMask(z), boundsIn2D), z, false);
            }
            return resultMask;
        }

        /// <summary>
        /// After the same size checks as Invert, cheap box tests come first. An empty mask, or a
        /// box disjoint from bounds on any axis, gives a new empty mask. A mask lying fully inside
        /// bounds is returned as the same instance. Only a partial overlap crops plane by plane
        /// over the shared z range.
        /// </summary>
        public static RegionMask3D Crop(RegionMask3D mask, GeometryBounds bounds)
        {
            RegionMask3D resultMask = new RegionMask3D();
            if (bounds.SizeX <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bounds), "SizeX cannot be negative or zero");
            }
            if (bounds.SizeY <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bounds), "SizeY cannot be negative or zero");
            }
            if (bounds.SizeZ <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bounds), "SizeZ cannot be negative or zero");
            }

            if (mask.IsEmpty)
            {
                return resultMask;
            }

            if (bounds.X2 < mask.X1 || mask.X2 < bounds.X1)
            {
                return resultMask;
            }

            if (bounds.Y2 < mask.Y1 || mask.Y2 < bounds.Y1)
            {
                return resultMask;
            }

            if (bounds.Z2 < mask.Z1 || mask.Z2 < bounds.Z1)
            {
                return resultMask;
            }

            // Full containment means cropping would remove nothing, so the input instance is
            // returned without any copy.
            if (bounds.X1 <= mask.X1 && mask.X2 <= bounds.X2 &&
                bounds.Y1 <= mask.Y1 && mask.Y2 <= bounds.Y2 &&
                bounds.Z1 <= mask.Z1 && mask.Z2 <= bounds.Z2)
            {
                return mask;
            }

            int startZ = Math.Max(mask.Z1, bounds.Z1);
            int endZ = Math.Min(mask.Z2, bounds.Z2);
            var boundsIn2D = bounds.Bounds2D;
            for (int z = startZ; z <= endZ; z++)
            {
                resultMask.Set(RegionMaskOperations.Crop(mask.GetRegionMask(z), boundsIn2D), z, false);
            }
            return resultMask;
        }

        /// <summary>
        /// Fill holes in 3D mask
        /// </summary>
        /// <param name="mask">3D mask to be cleared</param>
        /// <param name="in2D">determines if inclusions are filled only within plane or also in the 3rd dimension</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>cleared 3D mask</returns>
        public static RegionMask3D FillInclusions(RegionMask3D mask, bool in2D, System.Threading.CancellationToken cancellation)
        {
            // Passes null for both size limits, which in the 3D case takes the plain complement
            // path that fills every hole.
            return FillInclusions(mask, null, null, in2D, cancellation);
        }

        /// <summary>
        /// Fill holes in 3D mask
        /// </summary>
        /// <param name="mask">3D mask to be cleared</param>
        /// <param name="minimumInclusionSize">inclusions smaller than this size are kept open</param>
        /// <param name="maximumInclusionSize">inclusions bigger than this size are kept open</param>
        /// <param name="in2D">determines if inclusions are filled only within plane or also in the 3rd dimension</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>cleared 3D mask</returns>
        public static RegionMask3D FillInclusions(RegionMask3D mask, long? minimumInclusionSize, long? maximumInclusionSize, bool in2D, System.Threading.CancellationToken cancellation)
        {
            // Has three paths. in2D fills holes in each plane alone and returns the planes filled
            // so far when cancelled. The 3D path with size limits gets the holes that pass the
            // limits and merges them into the mask. The 3D path without limits fills every
            // enclosed cavity using the complement. Both 3D paths return the original mask
            // unchanged when cancelled.
            if (in2D)
            {
                RegionMask3D result = new RegionMask3D();
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    result.Set(RegionMaskOperations.FillInclusions(mask.GetRegionMask(z), minimumInclusionSize, maximumInclusionSize), z, false);
                    if (cancellation.IsCancellationRequested)
                    {
                        return result;
                    }
                }
                return result;
            }

            // in 3D
            else if (minimumInclusionSize != null || maximumInclusionSize != null)
            {
                // Holes are found as 3D components and filtered by voxel count, so only cavities
                // whose size is within the limits are filled. The others stay open.
                var inclusions = GetInclusions(mask, minimumInclusionSize, maximumInclusionSize, in2D, cancellation);
                if (cancellation.IsCancellationRequested)
                {
                    return mask;
                }
                // The original mask is appended to the holes, so a single multi-mask union gives
                // the mask with the chosen holes filled.
                var inverted = inclusions.Append(mask);
                var result = Union(inverted, cancellation);
                if (cancellation.IsCancellationRequested)
                {
                    return mask;
                }
                return result;
            }
            else
            {
                // use invert and find outer part
                int offset = 1;
                // Enlarging the box by one voxel on every side makes the complement's outer shell
                // connected all around the mask, so all outside space forms a single component.
                GeometryBounds inverseBounds = new GeometryBounds
                {
                    X1 = mask.X1 - offset,
                    Y1 = mask.Y1 - offset,
                    Z1 = mask.Z1 - offset,
                    X2 = mask.X2 + offset,
                    Y2 = mask.Y2 + offset,
                    Z2 = mask.Z2 + offset,
                };

                var inverse = Invert(mask, inverseBounds);
                if (cancellation.IsCancellationRequested)
                {
                    return mask;
                }
                // The complement is split without full connectivity, so background voxels that
                // touch a cavity only at an edge or corner do not join it to the outside.
                var components = ExtractConnectedComponents(inverse, false, cancellation);
                if (cancellation.IsCancellationRequested || components.Length == 0)
                {
                    return mask;
                }

                // Components come back grouped by lowest plane. The enlarged box's bottom plane
                // lies below the mask, so it belongs wholly to the outside component, and no
                // enclosed cavity can start there. Index 0 is therefore the outer background.
                var lowestComponent = components[0];

                // fill holes
                var difference = Difference(inverse, lowestComponent);
                if (cancellation.IsCancellationRequested)
                {
                    return mask;
                }

                var result = Union(mask, difference);
                if (cancellation.IsCancellationRequested)
                {
                    return mask;
                }

                return result;
            }
        }

        /// <summary>
        /// Get inclusion (holes) in 3D mask
        /// </summary>
        /// <param name="mask">3D mask to extract inclusions from</param>
        /// <param name="in2D">directs extraction in 2D (only in xy plane, then extract connected components) or in 3D</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>array of 3D masks with inclusion</returns>
        public static RegionMask3D[] GetInclusions(RegionMask3D mask, bool in2D, System.Threading.CancellationToken cancellation)
        {
            // Calls the full overload with no size limits.
            return GetInclusions(mask, null, null, in2D, cancellation);
        }

        /// <summary>
        /// Get inclusion (holes) in 3D mask
        /// </summary>
        /// <param name="mask">3D mask to extract inclusions from</param>
        /// <param name="minimumInclusionSize">inclusions smaller than this size are not extracted; smaller number is prefered</param>
        /// <param name="maximumInclusionSize">inclusions bigger than this size are not extracted; bigger number is prefered</param>
        /// <param name="in2D">determines if inclusions are searched only within plane or also in the 3rd dimension</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>array of 3D masks with inclusion</returns>
        public static RegionMask3D[] GetInclusions(RegionMask3D mask, long? minimumInclusionSize, long? maximumInclusionSize, bool in2D, System.Threading.CancellationToken cancellation)
        {
            // In 2D mode, each plane's holes are found by the 2D method, with the size limits
            // applied to each plane's hole area. They are stored as one hole mask, and that stack
            // is split into 3D components. Holes in neighbouring planes that overlap therefore
            // come back as a single inclusion. In 3D mode, the holes are the complement components
            // other than the outside one, filtered by voxel count.
            if (in2D)
            {
                var invertedMask = new RegionMask3D();
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    invertedMask.Set(RegionMaskOperations.Union(RegionMaskOperations.GetInclusions(mask.GetRegionMask(z), minimumInclusionSize, maximumInclusionSize)), z, false);
                    if (cancellation.IsCancellationRequested)
                    {
                        return Array.Empty<RegionMask3D>();
                    }
                }

                // Connectivity is not full here, so holes in neighbouring planes join only where
                // they overlap in XY, not where they touch diagonally.
                var components = ExtractConnectedComponents(invertedMask, false, cancellation);
                if (cancellation.IsCancellationRequested)
                {
                    return Array.Empty<RegionMask3D>();
                }

                return components.ToArray();
            }

            // in 3D
            var invertedMask3D = Invert(mask, new GeometryBounds
            {
                X1 = mask.X1 - 1,
                Y1 = mask.Y1 - 1,
                Z1 = mask.Z1 - 1,
                X2 = mask.X2 + 1,
                Y2 = mask.Y2 + 1,
                Z2 = mask.Z2 + 1
            });

            if (cancellation.IsCancellationRequested)
            {
                return Array.Empty<RegionMask3D>();
            }

            var components3D = ExtractConnectedComponents(invertedMask3D, false, cancellation);
            if (cancellation.IsCancellationRequested)
            {
                return Array.Empty<RegionMask3D>();
            }

            if (minimumInclusionSize != null || maximumInclusionSize != null)
            {
                long minimum = minimumInclusionSize == null ? 0 : (long)minimumInclusionSize;
                long maximum = maximumInclusionSize == null ? long.MaxValue : (long)maximumInclusionSize;
                // Skip(1) drops the outer background, which comes first because it alone starts in
                // the bottom plane of the widened box. Both limits are inclusive, a null minimum
                // acts as 0, and a null maximum acts as long.MaxValue. For example, with limits 10
                // and 100, holes of 5 and 101 voxels are dropped, while holes of 10 and 100 are
                // kept.
                return components3D.Skip(1).Where(h =>
                {
                    long voxelCount = h.GetVoxelCount();
                    if (voxelCount < minimum)
                    {
                        return false;
                    }
                    if (voxelCount > maximum)
                    {
                        return false;
                    }
                    return true;
                }).ToArray();
            }
            else
            {
                return components3D.Skip(1).ToArray(); // inverted biggest part is the mask itself, inverted back is the mask without any hole (inclusion)
            }
        }

        /// <summary>
        /// Extract border of 3D mask
        /// </summary>
        /// <param name="mask">3D mask to be processed</param>
        /// <param name="in2D">directs extraction in 2D (only in xy plane) or in 3D</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>3D mask with extracted border</returns>
        public static RegionMask3D ExtractBorder(RegionMask3D mask, bool in2D, System.Threading.CancellationToken cancellation)
        {
            // In 2D mode, each plane's 2D border is taken on its own. In 3D mode, a voxel is also
            // border when the voxel directly below or above it is not in the mask. Cancellation
            // returns the planes processed so far.
            RegionMask3D result = new RegionMask3D();
            if (in2D)
            {
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    result.Set(RegionMaskOperations.ExtractBorder(mask.GetRegionMask(z)), z, false);
                    if (cancellation.IsCancellationRequested)
                    {
                        return result;
                    }
                }
            }

            // in 3D
            else
            {
                // The complement only has to cover the mask's own XY box, because it is later
                // intersected with the current plane, which lies inside that box.
                Bounds2D maskBounds2D = new Bounds2D
                {
                    X1 = mask.X1,
                    X2 = mask.X2,
                    Y1 = mask.Y1,
                    Y2 = mask.Y2
                };
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    var prev = mask.GetRegionMask(z - 1);
                    var curr = mask.GetRegionMask(z);
                    var next = mask.GetRegionMask(z + 1);
                    // Voxels of the current plane that are missing from the previous or the next
                    // plane are kept. When a neighbouring plane is empty, its complement is the
                    // whole XY box, so every voxel of the current plane becomes border.
                    var intersectionOfPrevOrNext = RegionMaskOperations.Intersection(RegionMaskOperations.Union(RegionMaskOperations.Invert(prev, maskBounds2D), RegionMaskOperations.Invert(next, maskBounds2D)), curr);

                    var borderCurrent = RegionMaskOperations.ExtractBorder(curr);
                    result.Set(RegionMaskOperations.Union(borderCurrent, intersectionOfPrevOrNext), z, false);

                    if (cancellation.IsCancellationRequested)
                    {
                        return result;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Find if two 3D masks overlap
        /// </summary>
        /// <param name="maskA">first mask to be evaluated</param>
        /// <param name="maskB">second mask to be evaluated</param>
        /// <param name="useFullConnectivity">determines if touching voxels in neighbouring planes and diagonals count as overlap</param>
        /// <returns>return true if two 3D masks overlap</returns>
        public static bool Overlap(RegionMask3D maskA, RegionMask3D maskB, bool useFullConnectivity)
        {
            // Returns at the first plane that overlaps and skips empty planes of maskA. For
            // example, with maskA in planes 3..4 and maskB in 5..6 and full connectivity, only
            // plane 4 is walked, and its test against maskB's plane 5 finds the contact. Without
            // full connectivity the range is 5..4, so the loop never runs and the result is false.
            if (maskA.IsEmpty || maskB.IsEmpty)
            {
                return false;
            }

            int startZ = Math.Max(maskA.Z1, useFullConnectivity ? maskB.Z1 - 1 : maskB.Z1);
            int endZ = Math.Min(maskA.Z2, useFullConnectivity ? maskB.Z2 + 1 : maskB.Z2);
            // Only the shared z range is walked, widened by one plane of maskB on each side with
            // full connectivity. Then maskB's planes z - 1 and z + 1 are also tested.
            for (int z = startZ; z <= endZ; z++)
            {
                // test overlap of 2D masks if there is some intersection
                var plane1 = maskA.GetRegionMask(z);
                if (plane1.Count == 0)
                {
                    continue;
                }

                if (RegionMaskOperations.Overlap(plane1, maskB.GetRegionMask(z), useFullConnectivity))
                {
                    return true;
                }

                if (useFullConnectivity)
                {
                    if (RegionMaskOperations.Overlap(plane1, maskB.GetRegionMask(z - 1), useFullConnectivity))
                    {
                        return true;
                    }

                    if (RegionMaskOperations.Overlap(plane1, maskB.GetRegionMask(z + 1), useFullConnectivity))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Extract 3D connected components
        /// </summary>
        /// <param name="mask">mask to be procesed</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>array of connected components</returns>
        public static RegionMask3D[] ExtractConnectedComponents(this RegionMask3D mask, bool useFullConnectivity, System.Threading.CancellationToken cancellation)
        {
            // Uses one thread for the final sort and the same connectivity flag in XY and Z.
            return ExtractConnectedComponents(mask, useFullConnectivity, 1, cancellation);
        }

        public static RegionMask3D[] ExtractConnectedComponents(RegionMask3D mask, bool useFullConnectivity, int numberOfThreads, System.Threading.CancellationToken cancellation)
        {
            // Applies the single connectivity flag to both the in-plane and the between-plane
            // tests.
            return ExtractConnectedComponents(mask, useFullConnectivity, useFullConnectivity, numberOfThreads, cancellation);
        }

        /// <summary>
        /// Grows components upward one plane at a time. Each 2D piece of plane z is joined with
        /// every open component whose slice at z - 1 overlaps it. Components that received nothing
        /// from plane z are closed, because later planes can only connect to plane z. Closed
        /// components are gathered by starting plane, each group is sorted, and the groups are
        /// concatenated, so the output is ordered by lowest z first.
        /// </summary>
        public static RegionMask3D[] ExtractConnectedComponents(RegionMask3D mask, bool useFullConnectivityInXY, bool useFullConnectivityInZ, int numberOfThreads, System.Threading.CancellationToken cancellation)
        {
            if (mask.IsEmpty || cancellation.IsCancellationRequested)
            {
                return new RegionMask3D[0];
            }

            // Each 2D piece of the lowest plane starts its own open component, held as a new
            // single-plane 3D mask.
            var componentsFromPreviousPlane = RegionMaskOperations.ExtractConnectedComponents(mask.GetRegionMask(mask.Z1), useFullConnectivityInXY, false)
                .Select(planeMask =>
                {
                    RegionMask3D result = new RegionMask3D();
                    Union(result, planeMask, mask.Z1);
                    return result;
                }).ToList();

            // There is one list per plane of the mask, indexed by a component's Z1 minus mask.Z1.
            // For example, for a mask spanning z 10..14 there are five lists, and a component
            // starting at plane 12 goes into list 2.
            List<RegionMask3D>[] finishedComponents = Enumerable.Range(0, mask.SizeZ).Select(i => new List<RegionMask3D>()).ToArray();

            for (int z = mask.Z1 + 1; z <= mask.Z2; z++)
            {
                var planeComponents = RegionMaskOperations.ExtractConnectedComponents(mask.GetRegionMask(z), useFullConnectivityInXY, false);

                // The octree and merge map are rebuilt for every plane because the set of open
                // components changes after each plane.
                var octree = RegionMask3DOctreeCreator.CreateOctree(componentsFromPreviousPlane);
                var newToOldMerge = new MergeMap(componentsFromPreviousPlane);
                foreach (var planeComponent in planeComponents)
                {
                    // very likely components not belonging together are in different octree nodes
                    RegionMask3D[] manyOverlapping = octree.GetNodesInRange(planeComponent, z - 1, 1.8, true).SelectMany(node => node.Objects).Where(component => RegionMaskOperations.Overlap(component.GetRegionMask(z - 1), planeComponent, useFullConnectivityInZ)).ToArray();

                    // The piece and every open component overlapping it are handed to the merge
                    // map for plane z. The map's merged components are read only after all pieces
                    // of this plane are processed.
                    newToOldMerge.Merge(planeComponent, manyOverlapping, z);

                    if (cancellation.IsCancellationRequested)
                    {
                        return new RegionMask3D[0];
                    }
                }

                componentsFromPreviousPlane = new List<RegionMask3D>();

                foreach (var merged in newToOldMerge.MergedComponents)
                {
                    // A component whose top plane is still below z got no piece from this plane
                    // and cannot grow any further, so it moves to the list for its starting plane.
                    if (merged.Z2 < z)
                    {
                        finishedComponents[merged.Z1 - mask.Z1].Add(merged);
                    }
                    else
                    {
                        componentsFromPreviousPlane.Add(merged);
                    }
                }
            }

            // add last parts
            foreach (var merged in componentsFromPreviousPlane)
            {
                // Components still open after the top plane are closed here, because no plane is
                // left to extend them.
                finishedComponents[merged.Z1 - mask.Z1].Add(merged);
            }

            // sort components of each start plane in parallel
            System.Threading.Tasks.Parallel.For(0, finishedComponents.Length, new System.Threading.Tasks.ParallelOptions { CancellationToken = cancellation, MaxDegreeOfParallelism = numberOfThreads }, z =>
            {
                finishedComponents[z].Sort(new RegionMask3DXYComparer());
            });

            // Concatenating the lists in index order puts components with lower starting planes
            // first, and inside each start plane the RegionMask3DXYComparer order applies.
            return finishedComponents.SelectMany(list => list).ToArray();
        }

        /// <summary>
        /// Split 3D mask with a plane
        /// </summary>
        /// <param name="mask">mask to be split</param>
        /// <param name="splittingPlane">plane used to split mask</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>array of 3D masks split from mask</returns>
        public static RegionMask3D[] Split(RegionMask3D mask, Plane3D splittingPlane, bool useFullConnectivity, System.Threading.CancellationToken cancellation)
        {
            // Sorts every plane to one of two sides of the plane, then splits each side into 3D
            // connected components, with side 1's components first in the result. For a plane
            // parallel to XY, whole planes go to side 1 when z is at or below the plane's point Z.
            // For example, with point Z 4.5, planes up to 4 go to side 1 and planes from 5 go to
            // side 2.
            var xyPlane = new Plane3D(Point3D.Zero, new Vector3D(0, 0, 1));
            bool xyPlaneParallel = Plane3D.IsParallel(splittingPlane, xyPlane);

            RegionMask3D resultMask1 = new RegionMask3D();
            RegionMask3D resultMask2 = new RegionMask3D();
            for (int z = mask.Z1; z <= mask.Z2; z++)
            {
                var regionMask = mask.GetRegionMask(z);
                if (regionMask.Count == 0)
                {
                    continue;
                }

                if (xyPlaneParallel)
                {
                    if (z <= splittingPlane.Point.Z)
                    {
                        resultMask1.Set(regionMask, z, false);
                    }
                    else
                    {
                        resultMask2.Set(regionMask, z, false);
                    }
                }

                else
                {
                    // The horizontal helper plane is reused by moving its point to height z.
                    // Intersecting it with the splitting plane gives the line that cuts this
                    // plane, and its XY part is the 2D split line.
                    xyPlane.Point.Z = z;
                    var intersection = Plane3D.Intersection(splittingPlane, xyPlane);
                    var line2D = new Line2D(new Point2D(intersection.Point.X, intersection.Point.Y), new Vector2D(intersection.Vector.X, intersection.Vector.Y));
                    RegionMaskOperations.Split(regionMask, line2D, out RegionMask splittedMask1, out RegionMask splittedMask2);
                    resultMask1.Set(splittedMask1, z, false);
                    resultMask2.Set(splittedMask2, z, false);
                }

                if (cancellation.IsCancellationRequested)
                {
                    return new RegionMask3D[0];
                }
            }
            List<RegionMask3D> fullComponents = new List<RegionMask3D>();
            fullComponents.AddRange(ExtractConnectedComponents(resultMask1, useFullConnectivity, cancellation));
            if (cancellation.IsCancellationRequested)
            {
                return new RegionMask3D[0];
            }
            fullComponents.AddRange(ExtractConnectedComponents(resultMask2, useFullConnectivity, cancellation));
            if (cancellation.IsCancellationRequested)
            {
                return new RegionMask3D[0];
            }
            return fullComponents.ToArray();
        }

        /// <summary>
        /// Split 3D mask with a plane
        /// </summary>
        /// <param name="mask">mask to be split</param>
        /// <param name="splittingPlane">plane used to split mask</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>array of 3D masks split from mask</returns>
        [Obsolete("Use the other split function instead")]
        public static RegionMask3D[] Split(RegionComponentMask3D mask, Plane3D splittingPlane, bool useFullConnectivity, System.Threading.CancellationToken cancellation)
        {
            // Works like the other Split, except that each plane's separate 2D pieces are first
            // merged into one 2D mask before splitting.
            var xyPlane = new Plane3D(Point3D.Zero, new Vector3D(0, 0, 1));
            bool xyPlaneParallel = Plane3D.IsParallel(splittingPlane, xyPlane);

            RegionMask3D resultMask1 = new RegionMask3D();
            RegionMask3D resultMask2 = new RegionMask3D();
            for (int z = mask.Z1; z <= mask.Z2; z++)
            {
                var regionMasks = mask.GetRegionMasks(z);
                if (regionMasks.Count == 0)
                {
                    continue;
                }

                RegionMask regionMask = RegionMask.Empty;
                foreach (RegionMask r in regionMasks)
                {
                    regionMask = RegionMaskOperations.Union(regionMask, r);
                }

                if (xyPlaneParallel)
                {
                    if (z <= splittingPlane.Point.Z)
                    {
                        resultMask1.Set(regionMask, z, false);
                    }
                    else
                    {
                        resultMask2.Set(regionMask, z, false);
                    }
                }

                else
                {
                    xyPlane.Point.Z = z;
                    var intersection = Plane3D.Intersection(splittingPlane, xyPlane);
                    var line2D = new Line2D(new Point2D(intersection.Point.X, intersection.Point.Y), new Vector2D(intersection.Vector.X, intersection.Vector.Y));
                    RegionMaskOperations.Split(regionMask, line2D, out RegionMask splittedMask1, out RegionMask splittedMask2);
                    resultMask1.Set(splittedMask1, z, false);
                    resultMask2.Set(splittedMask2, z, false);
                }

                if (cancellation.IsCancellationRequested)
                {
                    return new RegionMask3D[0];
                }
            }
            List<RegionMask3D> fullComponents = new List<RegionMask3D>();
            fullComponents.AddRange(ExtractConnectedComponents(resultMask1, useFullConnectivity, cancellation));
            if (cancellation.IsCancellationRequested)
            {
                return new RegionMask3D[0];
            }
            fullComponents.AddRange(ExtractConnectedComponents(resultMask2, useFullConnectivity, cancellation));
            if (cancellation.IsCancellationRequested)
            {
                return new RegionMask3D[0];
            }
            return fullComponents.ToArray();
        }

        /// <summary>
        /// Translate 3D mask with an offset
        /// </summary>
        /// <param name="mask">mask to be translated</param>
        /// <param name="xOffset">how much the mask will be translated in the x-direction; negative numbers for opposite direction</param>
        /// <param name="yOffset">how much the mask will be translated in the y-direction; negative numbers for opposite direction</param>
        /// <param name="zOffset">how much the mask will be translated in the z-direction; negative numbers for opposite direction</param>
        /// <returns>translated 3D mask</returns>
        public static RegionMask3D Translate(RegionMask3D mask, int xOffset, int yOffset, int zOffset)
        {
            // Each plane is shifted in XY and stored at z + zOffset. For example, with zOffset -2,
            // plane 5 of the input becomes plane 3 of the result. A new mask is always built, even
            // when all offsets are zero.
            RegionMask3D resultMask = new RegionMask3D();
            for (int z = mask.Z1; z <= mask.Z2; z++)
            {
                resultMask.Set(RegionMask.Translate(mask.GetRegionMask(z), xOffset, yOffset), z + zOffset, false);
            }
            return resultMask;
        }

        /// <summary>
        /// Zoom 3D mask (bilinear interpolation)
        /// </summary>
        /// <param name="mask">input mask to be zoomed</param>
        /// <param name="sourceOffsetX">x offset of source image in um</param>
        /// <param name="sourceOffsetY">y offset of source image in um</param>
        /// <param name="sourceOffsetZ">z offset of source image in um</param>
        /// <param name="targetOffsetX">x offset of target image in um</param>
        /// <param name="targetOffsetY">y offset of target image in um</param>
        /// <param name="targetOffsetZ">z offset of target image in um</param>
        /// <returns>zoomed 3D mask</returns>
        public static RegionMask3D Zoom(RegionMask3D mask, int sourceOffsetX, int sourceOffsetY, int sourceOffsetZ, int targetOffsetX, int targetOffsetY, int targetOffsetZ, double zoomX, double zoomY, double zoomZ)
        {
            // An empty mask, or a zoom of 1 on every axis with equal offsets, returns the input
            // instance. A zoom of 1 with different offsets becomes a plain translation by the
            // offset differences.
            if (mask.IsEmpty)
            {
                return mask;
            }

            if (zoomX == 1 && zoomY == 1 && zoomZ == 1)
            {
                if (sourceOffsetX == targetOffsetX && sourceOffsetY == targetOffsetY && sourceOffsetZ == targetOffsetZ)
                {
                    return mask;
                }
                else
                {
                    return Translate(mask, targetOffsetX - sourceOffsetX, targetOffsetY - sourceOffsetY, targetOffsetZ - sourceOffsetZ);
                }
            }

            RegionMask3D resultMask = new RegionMask3D();

            // When shrinking in z, every target plane is built from all source planes that map
            // onto it, merged together before the XY zoom. A voxel set in any of those source
            // planes therefore survives. Target planes whose result is empty are not stored.
            if (zoomZ < 1)
            {
                int maskZ1 = RegionMaskOperations.Zoom(mask.Z1, sourceOffsetZ, targetOffsetZ, zoomZ, true);
                int maskZ2 = RegionMaskOperations.Zoom(mask.Z2, sourceOffsetZ, targetOffsetZ, zoomZ, false);
                double zoomZInverted = 1 / zoomZ;
                for (int z = maskZ1; z <= maskZ2; z++)
                {
                    // The target plane is mapped back with the inverted factor. The true and false
                    // flags give the first and last source plane of its range, as they give start
                    // and end everywhere in this class.
                    int sourceZStart = RegionMaskOperations.Zoom(z, targetOffsetZ, sourceOffsetZ, zoomZInverted, true);
                    int sourceZEnd = RegionMaskOperations.Zoom(z, targetOffsetZ, sourceOffsetZ, zoomZInverted, false);
                    RegionMask union = RegionMask.Empty;
                    for (int sz = sourceZStart; sz <= sourceZEnd; sz++)
                    {
                        union = RegionMaskOperations.Union(union, mask.GetRegionMask(sz));
                    }
                    union = RegionMaskOperations.Zoom(union, sourceOffsetX, sourceOffsetY, targetOffsetX, targetOffsetY, zoomX, zoomY);
                    if (!union.IsEmpty)
                    {
                        resultMask.Set(union, z, false);
                    }
                }
            }
            else
            {
                // When enlarging in z, or keeping the same z scale, each source plane is zoomed in
                // XY once, and the same 2D result is stored in every target plane that the source
                // plane covers.
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    int maskZ1 = RegionMaskOperations.Zoom(z, sourceOffsetZ, targetOffsetZ, zoomZ, true);
                    int maskZ2 = RegionMaskOperations.Zoom(z, sourceOffsetZ, targetOffsetZ, zoomZ, false);
                    RegionMask zoomedRegionMask = RegionMaskOperations.Zoom(mask.GetRegionMask(z), sourceOffsetX, sourceOffsetY, targetOffsetX, targetOffsetY, zoomX, zoomY);

                    for (int targetZ = maskZ1; targetZ <= maskZ2; targetZ++)
                    {
                        resultMask.Set(zoomedRegionMask, targetZ, false);
                    }
                }
            }

            return resultMask;
        }

        /// <summary>
        /// Derives the scale from the ratio of target size to mask size instead of taking zoom
        /// factors. An empty mask, or a target of the same size, returns the mask itself or a
        /// translation to the target's corner.
        /// </summary>
        public static RegionMask3D Zoom(RegionMask3D mask, GeometryBounds targetBounds)
        {
            if (mask.IsEmpty)
            {
                return mask;
            }

            if (mask.SizeX == targetBounds.SizeX && mask.SizeY == targetBounds.SizeY && mask.SizeZ == targetBounds.SizeZ)
            {
                if (mask.X1 == targetBounds.X1 && mask.Y1 == targetBounds.Y1 && mask.Z1 == targetBounds.Z1)
                {
                    return mask;
                }
                else
                {
                    return Translate(mask, targetBounds.X1 - mask.X1, targetBounds.Y1 - mask.Y1, targetBounds.Z1 - mask.Z1);
                }
            }

            var sourceBounds = new Bounds2D
            {
                X1 = mask.X1,
                X2 = mask.X2,
                Y1 = mask.Y1,
                Y2 = mask.Y2
            };
            var targetBounds2D = new Bounds2D
            {
                X1 = targetBounds.X1,
                X2 = targetBounds.X2,
                Y1 = targetBounds.Y1,
                Y2 = targetBounds.Y2
            };
            // For example, a mask 10 planes deep zoomed into a 5-plane target gives zoomZ 0.5, so
            // each target plane merges the source planes that map to it, two per target plane.
            double zoomZ = (double)targetBounds.SizeZ / mask.SizeZ;
            RegionMask3D resultMask = new RegionMask3D();
            if (zoomZ < 1)
            {
                double zoomZInverted = 1 / zoomZ;
                for (int z = targetBounds.Z1; z <= targetBounds.Z2; z++)
                {
                    int sourceZ1 = RegionMaskOperations.Zoom(z, targetBounds.Z1, mask.Z1, zoomZInverted, true);
                    int sourceZ2 = RegionMaskOperations.Zoom(z, targetBounds.Z1, mask.Z1, zoomZInverted, false);
                    RegionMask union = RegionMask.Empty;
                    for (int sz = sourceZ1; sz <= sourceZ2; sz++)
                    {
                        union = RegionMaskOperations.Union(union, mask.GetRegionMask(sz));
                    }
                    union = RegionMaskOperations.Zoom(union, sourceBounds, targetBounds2D);
                    if (!union.IsEmpty)
                    {
                        resultMask.Set(union, z, false);
                    }
                }
            }
            else
            {
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    // The covered target range is clamped to the target box, so plane mapping at
                    // the edges cannot write planes outside targetBounds.
                    int maskZ1 = Math.Max(targetBounds.Z1, RegionMaskOperations.Zoom(z, mask.Z1, targetBounds.Z1, zoomZ, true));
                    int maskZ2 = Math.Min(targetBounds.Z2, RegionMaskOperations.Zoom(z, mask.Z1, targetBounds.Z1, zoomZ, false));
                    RegionMask zoomedRegionMask = RegionMaskOperations.Zoom(mask.GetRegionMask(z), sourceBounds, targetBounds2D);

                    for (int targetZ = maskZ1; targetZ <= maskZ2; targetZ++)
                    {
                        resultMask.Set(zoomedRegionMask, targetZ, false);
                    }
                }
            }

            return resultMask;
        }

        /// <summary>
        /// Zoom 3D mask using nearest neighbor method
        /// </summary>
        /// <param name="mask">input mask to be zoomed</param>
        /// <param name="sourceOffsetX">x offset of source image in um</param>
        /// <param name="sourceOffsetY">y offset of source image in um</param>
        /// <param name="sourceOffsetZ">z offset of source image in um</param>
        /// <param name="targetOffsetX">x offset of target image in um</param>
        /// <param name="targetOffsetY">y offset of target image in um</param>
        /// <param name="targetOffsetZ">z offset of target image in um</param>
        /// <returns>zoomed 3D mask</returns>
        public static RegionMask3D NearestNeighborZoom(RegionMask3D mask, int sourceOffsetX, int sourceOffsetY, int sourceOffsetZ, int targetOffsetX, int targetOffsetY, int targetOffsetZ, double zoomX, double zoomY, double zoomZ)
        {
            // The same early returns as Zoom apply. The difference is in z shrinking: here each
            // source plane is zoomed in XY and merged only into the single target plane that its
            // start maps to, so source planes that map to the same target are merged there.
            if (mask.IsEmpty)
            {
                return mask;
            }

            if (zoomX == 1 && zoomY == 1 && zoomZ == 1)
            {
                if (sourceOffsetX == targetOffsetX && sourceOffsetY == targetOffsetY && sourceOffsetZ == targetOffsetZ)
                {
                    return mask;
                }
                else
                {
                    return Translate(mask, targetOffsetX - sourceOffsetX, targetOffsetY - sourceOffsetY, targetOffsetZ - sourceOffsetZ);
                }
            }

            RegionMask3D resultMask = new RegionMask3D();

            if (zoomZ < 1)
            {
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    RegionMask zoomedRegionMask = RegionMaskOperations.Zoom(mask.GetRegionMask(z), sourceOffsetX, sourceOffsetY, targetOffsetX, targetOffsetY, zoomX, zoomY);
                    // The in-place Union is used instead of Set, because several source planes can
                    // map to the same target plane and Set would keep only the last one.
                    Union(resultMask, zoomedRegionMask, RegionMaskOperations.Zoom(z, sourceOffsetZ, targetOffsetZ, zoomZ, true));
                }
            }
            else
            {
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    int maskZ1 = RegionMaskOperations.Zoom(z, sourceOffsetZ, targetOffsetZ, zoomZ, true);
                    int maskZ2 = RegionMaskOperations.Zoom(z, sourceOffsetZ, targetOffsetZ, zoomZ, false);
                    RegionMask zoomedRegionMask = RegionMaskOperations.Zoom(mask.GetRegionMask(z), sourceOffsetX, sourceOffsetY, targetOffsetX, targetOffsetY, zoomX, zoomY);

                    for (int targetZ = maskZ1; targetZ <= maskZ2; targetZ++)
                    {
                        resultMask.Set(zoomedRegionMask, targetZ, false);
                    }
                }
            }

            return resultMask;
        }

        /// <summary>
        /// Fill with a specific value the voxel positions defined by a 3D mask within the given bounds
        /// </summary>
        ///
        /// <remarks>
        /// array contains full image in x and y dimensions
        /// </remarks>
        /// <typeparam name="PixelType">data type of array</typeparam>
        /// <returns>true if any voxel was set</returns>
        public static bool FillInBuffer<PixelType>(RegionMask3D mask, GeometryBounds bounds, PixelType[] array, int offset, PixelType value, System.Threading.CancellationToken token)
        {
            // Wraps the array from offset to its end as a span and calls the span overload, so the
            // span's first element stands for the first voxel of plane bounds.Z1.
            return FillInBuffer(mask, bounds, new Span<PixelType>(array, offset, array.Length - offset), value, token);
        }

        /// <summary>
        /// The span holds consecutive planes of SizeX * SizeY values, starting at bounds.Z1, and
        /// only the shared z range is filled. For example, with bounds of 100 by 50 and Z1 = 3,
        /// plane 5 uses the slice starting at 10000 with length 5000. Cancellation returns what was
        /// set so far.
        /// </summary>
        public static bool FillInBuffer<PixelType>(RegionMask3D mask, GeometryBounds bounds, Span<PixelType> span, PixelType value, System.Threading.CancellationToken token)
        {
            int startZ = Math.Max(mask.Z1, bounds.Z1);
            int endZ = Math.Min(mask.Z2, bounds.Z2);
            var bounds2D = bounds.Bounds2D;
            bool voxelsSet = false;
            int sizePerPlane = bounds.SizeX * bounds.SizeY;
            for (int z = startZ; z <= endZ; z++)
            {
                var sliceSpan = span.Slice(sizePerPlane * (z - bounds.Z1), sizePerPlane);
                // The compound |= operator always runs the fill for each remaining plane, even
                // after an earlier plane reported a voxel. The result is true if any plane set a
                // voxel.
                voxelsSet |= RegionMaskOperations.FillInBuffer(mask.GetRegionMask(z), bounds2D, sliceSpan, value);
                if (token.IsCancellationRequested)
                {
                    return voxelsSet;
                }
            }

            return voxelsSet;
        }

        /// <summary>
        /// Picks the typed overload from the array's runtime element type, which covers byte,
        /// ushort, uint, float and double. The double value is converted with an explicit cast, so
        /// a fractional part is cut off for the integer types. Any other array type throws
        /// NotImplementedException.
        /// </summary>
        public static bool FillInBuffer(RegionMask3D mask, GeometryBounds bounds, Array array, int offset, double value, System.Threading.CancellationToken token)
        {
            if (array is byte[] arrayAsByte)
            {
                return FillInBuffer<byte>(mask, bounds, arrayAsByte, offset, (byte)value, token);
            }
            else if (array is ushort[] arrayAsUshort)
            {
                return FillInBuffer<ushort>(mask, bounds, arrayAsUshort, offset, (ushort)value, token);
            }
            else if (array is uint[] arrayAsUint)
            {
                return FillInBuffer<uint>(mask, bounds, arrayAsUint, offset, (uint)value, token);
            }
            else if (array is float[] arrayAsFloat)
            {
                return FillInBuffer<float>(mask, bounds, arrayAsFloat, offset, (float)value, token);
            }
            else if (array is double[] arrayAsDouble)
            {
                return FillInBuffer<double>(mask, bounds, arrayAsDouble, offset, (double)value, token);
            }

            throw new NotImplementedException("Unknown type of array: " + array.GetType());
        }

        #endregion Operations

        #region Modification

        /// <summary>
        /// Dilate 3D mask uniformly using a box (square/cube) structured element
        /// </summary>
        /// <param name="mask">source 3D mask</param>
        /// <param name="stepsX">number of steps in X direction</param>
        /// <param name="stepsY">number of steps in Y direction</param>
        /// <param name="stepsZ">number of steps in Z direction</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>dilated 3D mask</returns>
        public static RegionMask3D Dilation(RegionMask3D mask, int stepsX, int stepsY, int stepsZ, System.Threading.CancellationToken cancellation)
        {
            // The input instance is returned when every step is below 1, when any step is
            // negative, or when the mask is empty. A zero z step dilates each plane alone, and the
            // result keeps the mask's own z range.
            if ((stepsX < 1 && stepsY < 1 && stepsZ < 1) || stepsX < 0 || stepsY < 0 || stepsZ < 0 || mask.IsEmpty)
            {
                return mask;
            }

            RegionMask3D resultMask = new RegionMask3D();
            if (stepsZ == 0)
            {
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    resultMask.Set(RegionMaskOperations.Dilation(mask.GetRegionMask(z), stepsX, stepsY), z);
                    if (cancellation.IsCancellationRequested)
                    {
                        return resultMask;
                    }
                }
                return resultMask;
            }
            else
            {
                // The result extends stepsZ planes beyond each end. Each target plane first merges
                // the source planes within ±stepsZ, clamped to the mask, and then dilates that
                // merged plane in XY, which gives the same result as a full box. For example, with
                // stepsZ 1 and a mask in planes 4..6, target plane 3 uses only plane 4, and target
                // plane 5 merges planes 4, 5 and 6.
                for (int z = mask.Z1 - stepsZ; z <= mask.Z2 + stepsZ; z++)
                {
                    RegionMask union = RegionMask.Empty;
                    int startZ = Math.Max(mask.Z1, z - stepsZ);
                    int endZ = Math.Min(mask.Z2, z + stepsZ);
                    for (int currentZ = startZ; currentZ <= endZ; currentZ++)
                    {
                        union = RegionMaskOperations.Union(union, mask.GetRegionMask(currentZ));
                    }
                    resultMask.Set(RegionMaskOperations.Dilation(union, stepsX, stepsY), z, false);
                }
                return resultMask;
            }
        }

        /// <summary>
        /// The box element goes to the separable box dilation. Other shapes are built as a 3D mask
        /// around the origin with the step counts as extents, then applied with
        /// CenteredConcaveDilation.
        /// </summary>
        public static RegionMask3D Dilation(RegionMask3D mask, int stepsX, int stepsY, int stepsZ, StructuringElement element, System.Threading.CancellationToken cancellation)
        {
            if (element == StructuringElement.Box)
            {
                return Dilation(mask, stepsX, stepsY, stepsZ, cancellation);
            }

            if ((stepsX < 1 && stepsY < 1 && stepsZ < 1) || stepsX < 0 || stepsY < 0 || stepsZ < 0 || mask.IsEmpty)
            {
                return mask;
            }

            RegionMask3D unmovedElement = RegionMaskCreator.CreateRegionMask(element, 0, 0, 0, stepsX, stepsY, stepsZ);

            return CenteredConcaveDilation(mask, unmovedElement, cancellation);
        }

        /// <summary>
        /// Only the non-negative z planes of the element are read, and each result goes to both z -
        /// localZ and z + localZ, so the element's lower half is taken as the mirror of its upper
        /// half. For example, with an element spanning local planes -2..2, mask plane 10
        /// contributes to result planes 8..12. Plane 0 is merged twice into the same plane, which
        /// changes nothing.
        /// </summary>
        internal static RegionMask3D CenteredConcaveDilation(RegionMask3D mask, RegionMask3D concave, System.Threading.CancellationToken cancellation)
        {
            if (mask.IsEmpty || concave.IsEmpty)
            {
                return new RegionMask3D();
            }

            RegionMask3D result = new RegionMask3D();
            for (int z = mask.Z1; z <= mask.Z2; z++)
            {
                RegionMask maskPlane = mask.GetRegionMask(z);
                if (maskPlane.IsEmpty)
                {
                    continue;
                }

                for (int localZ = 0; localZ <= concave.Z2; localZ++)
                {
                    var dilated = RegionMaskOperations.CenteredConcaveDilation(maskPlane, concave.GetRegionMask(localZ));
                    Union(result, dilated, z - localZ);
                    Union(result, dilated, z + localZ);
                }
            }

            return result;
        }

        /// <summary>
        /// Erode 3D mask using a box (square/cube) structured element
        /// </summary>
        /// <param name="mask">source 3D mask</param>
        /// <param name="stepsX">number of steps in X direction</param>
        /// <param name="stepsY">number of steps in Y direction</param>
        /// <param name="stepsZ">number of steps in Z direction</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>eroded 3D mask</returns>
        public static RegionMask3D Erosion(RegionMask3D mask, int stepsX, int stepsY, int stepsZ, System.Threading.CancellationToken cancellation)
        {
            // The guard is the same as for dilation. If the mask is not larger than twice the
            // steps in any dimension, the result is empty. For example, with SizeX 4 and stepsX 2,
            // 4 <= 4 holds and the result is empty, while with SizeX 5 the erosion runs.
            if ((stepsX < 1 && stepsY < 1 && stepsZ < 1) || stepsX < 0 || stepsY < 0 || stepsZ < 0 || mask.IsEmpty)
            {
                return mask;
            }

            if (mask.SizeX <= (stepsX * 2) || mask.SizeY <= (stepsY * 2) || mask.SizeZ <= (stepsZ * 2))
            {
                return new RegionMask3D();
            }

            RegionMask3D resultMask = new RegionMask3D();
            if (stepsZ == 0)
            {
                for (int z = mask.Z1; z <= mask.Z2; z++)
                {
                    resultMask.Set(RegionMaskOperations.Erosion(mask.GetRegionMask(z), stepsX, stepsY), z);
                    if (cancellation.IsCancellationRequested)
                    {
                        return resultMask;
                    }
                }
            }
            else
            {
                // Only planes at least stepsZ away from both ends can survive. Each one starts
                // from a full plane over the mask's XY box, keeps only the voxels set in all
                // planes within ±stepsZ, and then erodes that result in XY.
                for (int z = (mask.Z1 + stepsZ); z <= (mask.Z2 - stepsZ); z++)
                {
                    RegionMask intersection = RegionMask.Full(new Bounds2D(mask.X1, mask.Y1, mask.X2, mask.Y2));
                    int startZ = Math.Max(mask.Z1, z - stepsZ);
                    int endZ = Math.Min(mask.Z2, z + stepsZ);
                    for (int currentZ = startZ; currentZ <= endZ; currentZ++)
                    {
                        intersection = RegionMaskOperations.Intersection(intersection, mask.GetRegionMask(currentZ));
                    }
                    resultMask.Set(RegionMaskOperations.Erosion(intersection, stepsX, stepsY), z);

                    if (cancellation.IsCancellationRequested)
                    {
                        return resultMask;
                    }
                }
            }

            return resultMask;
        }

        /// <summary>
        /// The box element goes to the separable box erosion. Other shapes are built around the
        /// origin from the step counts and used with the general element erosion.
        /// </summary>
        public static RegionMask3D Erosion(RegionMask3D mask, int stepsX, int stepsY, int stepsZ, StructuringElement element, System.Threading.CancellationToken cancellation)
        {
            if (element == StructuringElement.Box)
            {
                return Erosion(mask, stepsX, stepsY, stepsZ, cancellation);
            }

            if ((stepsX < 1 && stepsY < 1 && stepsZ < 1) || stepsX < 0 || stepsY < 0 || stepsZ < 0 || mask.IsEmpty)
            {
                return mask;
            }

            RegionMask3D unmovedElement = RegionMaskCreator.CreateRegionMask(element, 0, 0, 0, stepsX, stepsY, stepsZ);

            return Erosion(mask, unmovedElement, cancellation);
        }

        /// <summary>
        /// A result voxel at plane z is kept only if, for every element plane localZ, it survives
        /// the 2D erosion of mask plane z + localZ by that element plane. An element wider than the
        /// mask on any axis gives an empty result. For example, with an element spanning -1..1 and
        /// a mask spanning 10..20, result planes 11..19 are built, and plane 11 combines mask
        /// planes 10, 11 and 12.
        /// </summary>
        public static RegionMask3D Erosion(RegionMask3D mask1, RegionMask3D mask2, System.Threading.CancellationToken cancellation)
        {
            RegionMask3D resultMask = new RegionMask3D();
            if (mask1.IsEmpty || mask2.IsEmpty)
            {
                return resultMask;
            }

            if (mask1.SizeX <= mask2.SizeX - 1 || mask1.SizeY <= mask2.SizeY - 1 || mask1.SizeZ <= mask2.SizeZ - 1)
            {
                return resultMask;
            }

            // The 2D box is the range of positions where the element's XY extent still fits inside
            // the mask's XY box, so each intersection starts from every position that could
            // survive.
            Bounds2D erosionBounds2D = new Bounds2D(mask1.X1 - mask2.X1, mask1.Y1 - mask2.Y1, mask1.X2 - mask2.X2, mask1.Y2 - mask2.Y2);
            for (int z = mask1.Z1 - mask2.Z1; z <= mask1.Z2 - mask2.Z2; z++)
            {
                RegionMask intersection = RegionMask.Full(erosionBounds2D);
                for (int localZ = mask2.Z1; localZ <= mask2.Z2; localZ++)
                {
                    RegionMask mask = mask1.GetRegionMask(z + localZ);
                    RegionMask element = mask2.GetRegionMask(localZ);
                    intersection = RegionMaskOperations.Intersection(intersection, RegionMaskOperations.Erosion(mask, element));
                }
                resultMask.Set(intersection, z, false);
            }
            return resultMask;
        }

        /// <summary>
        /// Open 3D mask using the given structuring element
        /// </summary>
        /// <param name="mask">source 3D mask</param>
        /// <param name="stepsX">number of steps in X direction</param>
        /// <param name="stepsY">number of steps in Y direction</param>
        /// <param name="stepsZ">number of steps in Z direction</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>open 3D mask</returns>
        public static RegionMask3D Opening(RegionMask3D mask, int stepsX, int stepsY, int stepsZ, StructuringElement element, System.Threading.CancellationToken cancellation)
        {
            // Unlike erosion and dilation, this guard does not check for negative steps. The box
            // element uses box erosion followed by box dilation, and other shapes use element
            // erosion followed by centered dilation with the same element.
            if ((stepsX < 1 && stepsY < 1 && stepsZ < 1) || mask.IsEmpty)
            {
                return mask;
            }

            if (element == StructuringElement.Box)
            {
                var erosion = Erosion(mask, stepsX, stepsY, stepsZ, cancellation);
                return Dilation(erosion, stepsX, stepsY, stepsZ, cancellation);
            }

            RegionMask3D unmovedElement = RegionMaskCreator.CreateRegionMask(element, 0, 0, 0, stepsX, stepsY, stepsZ);

            var erosion2 = Erosion(mask, unmovedElement, cancellation);
            return CenteredConcaveDilation(erosion2, unmovedElement, cancellation);
        }

        /// <summary>
        /// Close 3D mask using the given structuring element
        /// </summary>
        /// <param name="mask">source 3D mask</param>
        /// <param name="stepsX">number of steps in X direction</param>
        /// <param name="stepsY">number of steps in Y direction</param>
        /// <param name="stepsZ">number of steps in Z direction</param>
        /// <param name="cancellation">some mechanism for cancelling in the middle of operation</param>
        /// <returns>closed 3D mask</returns>
        public static RegionMask3D Closing(RegionMask3D mask, int stepsX, int stepsY, int stepsZ, StructuringElement element, System.Threading.CancellationToken cancellation)
        {
            // Closing runs in the reverse order to opening, dilation first and erosion second. The
            // box element uses the box methods, and other shapes build one element around the
            // origin and use it for both steps.
            if ((stepsX < 1 && stepsY < 1 && stepsZ < 1) || mask.IsEmpty)
            {
                return mask;
            }
            if (element == StructuringElement.Box)
            {
                var dilation = Dilation(mask, stepsX, stepsY, stepsZ, cancellation);
                return Erosion(dilation, stepsX, stepsY, stepsZ, cancellation);
            }

            RegionMask3D unmovedElement = RegionMaskCreator.CreateRegionMask(element, 0, 0, 0, stepsX, stepsY, stepsZ);

            var dilation2 = CenteredConcaveDilation(mask, unmovedElement, cancellation);
            return Erosion(dilation2, unmovedElement, cancellation);
        }

        #endregion Modification
    }
}
