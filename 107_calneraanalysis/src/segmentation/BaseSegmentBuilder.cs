/*
 * Groups the per-plane polygons of one time frame into 3D segment objects by linking regions that
 * overlap between adjacent planes. BuildSegments first rasterises every polygon that has bounds
 * into a RegionComponentMask3D keyed by plane. It then walks the planes in order, and
 * GetBelongingSegment merges each plane region with any touching segment from the previous plane
 * or from the current one. Segments absorbed by a merge are cleared rather than dropped, so the
 * final pass skips empty ones and turns the rest into SegmentObjects with one region-mask geometry
 * per plane. A cancel request on the monitor makes it return null.
 */
using System.Collections.Generic;

using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation
{
    public class BaseSegmentBuilder : SegmentBuilder
    {
        public override HashSet<StorageObject>? BuildSegments(Dictionary<uint, List<Polygon>>? polygons, uint frame, uint firstPlane, uint lastPlane, IEnumerable<int> channels, IProgressMonitor monitor)
        {
            if (polygons == null) return null;

            var z = new RegionComponentMask3D();
            var builder = new PolygonRegionMaskBuilder();
            // A plane with no entry in the dictionary is skipped here and has no regions in the
            // second pass.
            for (var p = firstPlane; p <= lastPlane; ++p)
            {
                if (polygons.TryGetValue(p, out var planePolygons))
                {
                    foreach (var polygon in planePolygons)
                        if (polygon.GetBounds() != null)
                        {
                            z.Add(builder.GetRegionMask(polygon), (int)p);
                            if (monitor.IsCanceled) return null;
                        }
                }
            }

            var result = new HashSet<RegionMask3D>();
            var lastSegments = new HashSet<RegionMask3D>();
            for (var p = firstPlane; p <= lastPlane; ++p)
            {
                var planeRegions = z.GetRegionMasks((int)p);
                var segments = new HashSet<RegionMask3D>();
                foreach (var planeRegion in planeRegions)
                {
                    var belongingSegment = GetBelongingSegment(lastSegments, planeRegion, (int)p, monitor);
                    if (belongingSegment == null)
                    {
                        belongingSegment = new RegionMask3D();
                        belongingSegment.Set(planeRegion, (int)p);
                    }
                    result.Add(belongingSegment);
                    segments.Add(belongingSegment);
                    // A newly created segment enters lastSegments only here, which lets later
                    // regions on this same plane be tested against it at z.
                    lastSegments.Add(belongingSegment);
                    if (monitor.IsCanceled)
                        return null;
                }
                // Only segments touched on this plane carry forward, so a plane with no regions
                // ends all open segments and nothing links across it.
                lastSegments = segments;
            }
            var objects = new HashSet<StorageObject>();
            foreach (var segment in result)
                if (!segment.IsEmpty)
                {
                    var segmentObject = new SegmentObject {
                        Geometries = new List<Geometry>()
                    };
                    for (var z1 = segment.Z1; z1 <= segment.Z2; ++z1)
                        segmentObject.Geometries.Add(new RegionMaskGeometry(segment.GetRegionMask(z1), (int)z1));
                    segmentObject.UpdateBounds();
                    // Every geometry here belongs to the single frame passed in, so the time
                    // bounds are pinned to that frame after the spatial bounds are updated.
                    segmentObject.Bounds!.T1 = (int)frame;
                    segmentObject.Bounds.T2 = (int)frame;
                    objects.Add(segmentObject);
                }
            monitor.Done();
            return objects;
        }

        /// <summary>
        /// Collects every segment whose mask on plane z-1, or failing that on plane z, intersects
        /// mask, and fuses them with mask into one new segment. Each fused segment is cleared and
        /// replaced in segments by the union, so any other set still holding it sees an empty
        /// segment. Returns null when nothing intersects or on cancel. Example: a region on plane 5
        /// touching segments A and B from plane 4 yields one segment A∪B∪region, and A and B become
        /// empty.
        /// </summary>
        private RegionMask3D? GetBelongingSegment(HashSet<RegionMask3D> segments, RegionMask mask, int z, IProgressMonitor monitor)
        {
            var belongingSegments = new HashSet<RegionMask3D>();
            foreach (var segment in segments)
            {
                if (monitor.IsCanceled) return null;
                if (segment.IsEmpty) continue;
                if (RegionMaskOperations.Intersect(segment.GetRegionMask(z - 1), mask))
                    belongingSegments.Add(segment);
                else if (RegionMaskOperations.Intersect(segment.GetRegionMask(z), mask))
                    belongingSegments.Add(segment);
            }
            if (belongingSegments.Count == 0) return null;

            var result = new RegionMask3D();
            result.Set(mask, z);
            foreach (var segment in belongingSegments)
            {
                if (monitor.IsCanceled)
                    return null;
                result = RegionMaskOperations3D.Union(result, segment);
                segment.Clear();
                segments.Remove(segment);
            }
            segments.Add(result);
            return result;
        }
    }
}
