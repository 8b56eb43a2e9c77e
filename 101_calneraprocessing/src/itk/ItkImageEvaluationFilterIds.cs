/*
 * Integer identifiers for single-input evaluation filters. The codes are explicit and sparse,
 * running from 1 for extrema, statistics and histogram up to 10000, so declaration order does not
 * affect them.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;


namespace calnera.processing.itk
{
    internal enum ItkImageEvaluationFilterIds : int
    {
        Extrema=1,
        Statistics=2,
        Histogram=3,
        OrientedBoundingBoxEvaluator=100,
        InnerSphereEvaluator=101,
        MembraneEnhancementEvaluator=2001,
        ObjectnessMeasureEvaluator=2002,
        Texture2DEvaluator=2003,
        Canny=2200,
        GradientMagnitude=2201,
        AdvancedNormalization=2601,
        LOGRangeAndThreshold=4005,
        NucleusSeeding=4100,
        GradientMagnitudeQuantileEvaluator=10000
    }
}
