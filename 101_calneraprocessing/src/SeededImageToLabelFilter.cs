/*
 * Contract for filters that label an input block guided by a seed label block, writing a label or
 * intermediate block and returning the object count.
 */
using calnera.ImageAbstraction;
using calnera.processing.data;


namespace calnera.processing
{
    public interface SeededImageToLabelFilter : ProcessingObject
    {
        void ProcessBlock(ProcessingBlock input, LabelProcessingBlock seeds, LabelProcessingBlock output, out long objectCount, IProgressMonitor monitor);

        void ProcessBlockWithIntermediateSteps(ProcessingBlock input, LabelProcessingBlock seeds, IntermediateBlock output, out long objectCount, IProgressMonitor monitor);
    }
}
