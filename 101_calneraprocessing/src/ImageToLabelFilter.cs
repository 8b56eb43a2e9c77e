/*
 * Contract for filters that label one input block into a label or intermediate block, reporting
 * the object count through an out parameter.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.processing
{
    public interface ImageToLabelFilter : ProcessingObject
    {
        void ProcessBlock(ProcessingBlock input, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor);

        void ProcessBlockWithIntermediateSteps(ProcessingBlock input, IntermediateBlock output, out long objectCount, IProgressMonitor monitor);
    }
}
