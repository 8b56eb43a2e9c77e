/*
 * Integer identifiers for label-producing filters: unseeded methods at 1 to 6, seeding-based ones
 * at 100 and 101, and seeded thresholding at 200.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.processing.itk
{
    internal enum ItkImageToLabelFilterIds : int
    {
        LabelImageSegmentation=1,
        ThresholdSegmentation=2,
        MembraneWatershedSegmentation=3,
        SimpleWatershedSegmentation=4,
        BlobFinderSegmentation=5,
        MeanVarianceThresholdSegmentation=6,
        NucleusSeedingSegmentation=100,
        MembraneSeedingSegmentation=101,
        SeededThresholdSegmentation=200
    }
}
