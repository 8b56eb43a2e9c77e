/*
 * Defines processing objects that combine two input blocks into one output block, either directly
 * or as an intermediate block of layered results.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.processing
{
    public interface BinaryImageToImageFilter : ProcessingObject
    {
        void ProcessBlock(ProcessingBlock input1, ProcessingBlock input2, ProcessingBlock output, IProgressMonitor monitor);

        void ProcessBlockWithIntermediateSteps(ProcessingBlock input1, ProcessingBlock input2, IntermediateBlock output, IProgressMonitor monitor);
    }
}
