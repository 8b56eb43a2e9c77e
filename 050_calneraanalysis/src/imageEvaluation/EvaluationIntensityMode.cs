/*
 * Three intensity modes for image evaluation, numbered Normal 0, Low 1 and None 2.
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
    public enum EvaluationIntensityMode
    {
        Normal,
        Low,
        /// <summary>
        /// None comes last, so the default value of this type is Normal, not None.
        /// </summary>
        None
    }
}
