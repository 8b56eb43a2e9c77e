/*
 * Defines the contract for processing objects that evaluate two input blocks together over a given
 * region.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;


namespace calnera.processing
{
    public interface BinaryImageEvaluationFilter : ProcessingObject
    {
        ImageEvaluation[] ProcessBlock(ProcessingBlock input1, ProcessingBlock input2, BlockBounds regionToEvaluate, IProgressMonitor monitor);
    }
}
