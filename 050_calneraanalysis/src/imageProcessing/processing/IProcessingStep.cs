using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;

namespace calnera.analysis.imageProcessing.processing
{
    /// <summary>
    /// The step argument of RequiredWorkAmount is one of the ProcessorSteps constants, Init (0)
    /// through Release (8); Prepare, for example, is passed as 1.
    /// </summary>
    public interface IProcessingStep
    {
        /// <summary>
        /// Gets or sets the max number of parallel threads.
        /// </summary>
        int MaximumNumberOfThreads { get; set; }

        /// <summary>
        /// Gets the required step amount of a specified operation step.
        /// The required step amount is a numerical indicator of the work that must be performed for a given extent, the given operation step
        /// for the processor. For example the Prepare method might be one step that might valuate to "2" for a given extent and the step "ProcessorSteps.Prepare".
        /// </summary>
        double RequiredWorkAmount(Extent extent, int step);
    }
}
