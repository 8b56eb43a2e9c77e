/*
 * Lists five evaluator choices for image evaluation.
 */
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.core;
using calnera.analysis.imageToImage.processing;
using calnera.analysis.imageToImage.operations;
using calnera.ImageAbstraction;
using calnera.analysis.imageToImage.filters;

namespace calnera.analysis.imageEvaluation
{
    /// <summary>
    /// The members have implicit values 0 to 4, so reordering or inserting members changes their
    /// numeric values.
    /// </summary>
    public enum LegacyEvaluator
    {
        MembraneEnhancement,
        ObjectnessMeasure,
        AutoThreshold,
        Mean,
        ColorRangeBasedHistogram
    }
}
