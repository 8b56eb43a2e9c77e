/*
 * Contract for single-input filters that write either one output block or an intermediate block
 * whose layers hold intermediate results.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing
{
    public interface ImageToImageFilter : ProcessingObject
    {
        void ProcessBlock(ProcessingBlock input, ProcessingBlock output, IProgressMonitor monitor);

        void ProcessBlockWithIntermediateSteps(ProcessingBlock input, IntermediateBlock output, IProgressMonitor monitor);
    }
}
