using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;

using System;

namespace calnera.processing
{
    /// <summary>
    /// Evaluates an input block and returns evaluations that an aggregator can merge across blocks.
    /// </summary>
    public interface ImageEvaluationFilter : ProcessingObject
    {
        /// <summary>
        /// Specific image evaluation processing block method. 
        /// </summary>
        /// <param name="input">IntensityInputImage block</param>
        /// <param name="monitor">Progress monitor with cancel ability</param>
        /// <returns>Array of image evaluations</returns>
        ImageEvaluation[] ProcessBlock(ProcessingBlock input, BlockBounds regionToEvaluate, IProgressMonitor monitor);

        /// <summary>
        /// Specific image evaluation processing block method with mask. 
        /// </summary>
        /// <param name="input">IntensityInputImage block</param>
        /// <param name="mask">Mask image block</param>
        /// <param name="monitor">Progress monitor with cancel ability</param>
        /// <returns>Array of image evaluations</returns>
        ImageEvaluation[] ProcessBlock(ProcessingBlock input, BlockBounds regionToEvaluate, MaskProcessingBlock mask, IProgressMonitor monitor);
    }
}
