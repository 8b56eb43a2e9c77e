/*
 * Abstract strategy that turns the per-plane polygons of one frame into segment storage objects;
 * BuildSegments may return null, as the base segment builder does on cancel.
 */
using System.Collections.Generic;

using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.geometry;

namespace calnera.analysis.segmentation
{
    public abstract class SegmentBuilder
    {
        public abstract HashSet<StorageObject>? BuildSegments(Dictionary<uint, List<Polygon>>? polygons, uint frame, uint firstPlane, uint lastPlane, IEnumerable<int> channels, IProgressMonitor monitor);

        protected SegmentBuilder()
        {
        }
    }
}
