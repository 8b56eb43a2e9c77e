/*
 * Adds no members to SegmentationRequest and exists only as its own distinct type.
 */
using calnera.analysis.core;
using calnera.analysis.segmentation;
using calnera.ImageAbstraction;
using calnera.processing.settings;

namespace calnera.analysis.regiongrowing
{
    public class RegionGrowingRequest : SegmentationRequest
    {
    }
}
