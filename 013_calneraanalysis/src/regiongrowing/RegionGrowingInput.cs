/*
 * Segmentation input that adds an object storage and a list of object tags for region growing.
 */
using calnera.analysis.core;
using calnera.analysis.segmentation;
using calnera.ImageAbstraction;

namespace calnera.analysis.regiongrowing
{
    public class RegionGrowingInput: SegmentationInput
    {
        public ObjectStorage InputObjectStorage;
        public string [] InputObjectTags;
    }
}
