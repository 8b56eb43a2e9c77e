/*
 * Defines a single contract for obtaining a region mask, optionally given a TransformationHelper.
 */
using calnera.objectstore;
using calnera.objectstore.meassuredobject.value;
using calnera.objectstore.regionmask;
using calnera.ObjectStore.Commands;
using calnera.toolsets.machineLearning;
using calnera.units;

namespace calnera.browser.MachineLearningPalette.tool
{
    public interface IRegionMaskProvider
    {
        /// <summary>
        /// The transform parameter defaults to null, so callers may omit it; what null means is
        /// left to each implementation.
        /// </summary>
        RegionMask GetRegionMask(TransformationHelper transform = null);
    }

}
