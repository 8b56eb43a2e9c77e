/*
 * Settings that a region-growing operation exposes: the growing method and channel, the four
 * watershed parameters that SeededWatershedBasedLabeler also carries, and the input port it reads.
 */
using calnera.analysis.core;
using calnera.analysis.segmentation.operations;
using calnera.analysis.utils;
using calnera.processing;

namespace calnera.analysis.seededsegmentation.operations
{
    public interface IRegionGrowingOperation
    {
        RegionGrowingType RGMethod { get; set; }
        InputId RGChannel { get; set; }

        double Threshold { get; set; }
        double MaximumDistance { get; set; }
        bool MaskSeeds { get; set; }
        bool LowContrastBorders { get; set; }

        InputPort RGInputPort { get; }
    }
}
