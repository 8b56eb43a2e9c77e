/*
 * Abstract base for publishers that keep the region masks of accepted and filtered objects for
 * callers to read afterwards; Clear lets callers release them.
 */
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.regionmask;

namespace calnera.analysis.segmentation.publishers
{
    public abstract class RegionMasksObjectPublisher : ObjectPublisher
    {
        public abstract IEnumerable<RegionMask3D> RegionMasks { get; }
        public abstract IEnumerable<RegionMask3D> FilteredRegionMasks { get; }

        public abstract void Clear();
    }
}
