/*
 * Merges every geometry of each accepted object into a single RegionMask3D by union, placing each
 * one at its geometry's Z1 plane. Filtered objects are ignored. The mask is never reset here, so
 * it keeps accumulating across calls until it is replaced through the setter.
 */
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.publishers
{
    public class RegionMaskObjectPublisher : ObjectPublisher
    {
        public RegionMask3D RegionMask { get; set; } = new RegionMask3D();

        public override OperationResult Process(IList<StorageObject> objects,
            IList<StorageObject> filteredObjects, ObjectStorage objectStorage,
            IProgressMonitor monitor)
        {
            foreach (var obj in objects)
            {
                if (monitor.IsCanceled)
                {
                    return OperationResult.Canceled();
                }

                foreach (var geometry in obj.Geometries)
                {
                    RegionMaskOperations3D.Union(RegionMask, geometry.GetRegionMask(), geometry.Bounds.Z1);
                }
            }

            monitor.Done();

            return OperationResult.Ok();
        }
    }
}
