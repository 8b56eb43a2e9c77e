/*
 * Contract for filters fed input blocks one at a time, between a begin call that takes the output
 * bounds and an end call that writes the output.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.processing
{
    public interface MultaryImageToImageFilter : ProcessingObject
    {
        void BeginProcessing(BlockBounds outputBounds);

        void ProcessBlock(ProcessingBlock input, IProgressMonitor monitor);

        void EndProcessing(ProcessingBlock output, IProgressMonitor monitor);

        void EndProcessing(IntermediateBlock output, IProgressMonitor monitor);
    }
}
