/*
 * Contract for filters that label an RGB input block into a label block and report the object
 * count.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.processing
{
    public interface RGBImageToLabelFilter : ProcessingObject
    {
        void ProcessBlock(RGBProcessingBlock input, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor);
    }
}
