/*
 * Declares an accumulator that takes scanline items keyed by row y and yields a region mask.
 */
using calnera.objectstore.geometry;

namespace calnera.objectstore.regionmask;

public interface IRegionMaskBuilder
{
    void Add(int y, ScanlineItem item);
    RegionMask GetRegionMask();
}
