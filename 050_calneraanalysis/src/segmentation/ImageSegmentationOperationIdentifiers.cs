/*
 * Identifier strings for five segmentation operations. Each one is the namespace name followed by
 * a dot and an operation suffix. Because they are const, code that references them embeds the
 * text, so a changed value takes effect there only after recompiling.
 */
namespace calnera.analysis.segmentation
{
    public static class ImageSegmentationOperationIdentifiers
    {
        public const string LOCAL_THRESHOLD_ID = "calnera.analysis.segmentation.LocalThreshold";
        public const string INTENSITY_THRESHOLD_ID = "calnera.analysis.segmentation.IntensityThreshold";
        public const string LABEL_IMAGE_SEGMENTATION_ID = "calnera.analysis.segmentation.LabelImage";
        public const string MEMBRANE_WATERSHED_ID = "calnera.analysis.segmentation.MembraneWatershed";
        public const string RGB_THRESHOLD_ID = "calnera.analysis.segmentation.RGBThreshold";
    }
}
