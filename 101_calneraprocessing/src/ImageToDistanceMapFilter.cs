/*
 * Contract for processing objects that turn one input block into a distance-map output block.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.processing
{
    public interface ImageToDistanceMapFilter : ProcessingObject
    {
        void ProcessBlock(ProcessingBlock input, DistanceMapProcessingBlock output, IProgressMonitor monitor);
    }
}
