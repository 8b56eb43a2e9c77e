/*
 * Builds 3D objects plane by plane. Each 2D mask added on a plane is joined with every stored 3D
 * mask that intersects it on the previous plane, and those matched 3D masks are replaced by the
 * combined result.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.regionmask;

namespace calnera.objectstore.commands.convert
{
    internal class MergedGeometryList
    {
        public ISet<RegionMask3D> Geometries { get; private set; } = new HashSet<RegionMask3D>();

        public void Add(int plane, IEnumerable<RegionMask> masks)
        {
            foreach (var mask in masks)
            {
                var neighbours = new HashSet<RegionMask3D>();

                foreach (var geom in Geometries)
                {
                    // Only the slice one plane below is tested, so masks that touch on the same
                    // plane, or across a gap of planes, are not joined here.
                    if (geom.GetRegionMask(plane - 1).Intersect(mask))
                    {
                        neighbours.Add(geom);
                    }
                }

                var extMask = new RegionMask3D();
                extMask.Union(mask, plane);

                // When one mask overlaps several earlier objects, all of them are removed and
                // folded into the single new mask, joining those objects into one.
                foreach (var n in neighbours)
                {
                    Geometries.Remove(n);
                    extMask = extMask.Union(n);
                } 

                Geometries.Add(extMask);
            }
        }

        public void Filter(System.Func<RegionMask3D, bool> predicate)
        {
            // Builds a new set rather than removing from the old one, so callers holding the
            // previous set keep seeing its old contents.
            Geometries = new HashSet<RegionMask3D>(Geometries.Where(predicate));
        }
    }
}
