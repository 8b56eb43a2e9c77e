/*
 * Lets a processing step report and change the scope it is prepared over: a plane, a time point or
 * an image set.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;

namespace calnera.analysis.imageProcessing.processing
{
    public interface IPreparationProcessingStep
    {
        PreparationRange PreparationRange { get; set; }
    }
}
