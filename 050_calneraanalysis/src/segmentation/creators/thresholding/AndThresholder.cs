/*
 * Combines several thresholders with a logical AND. Init forwards the block to each one, and Valid
 * stops at the first failing thresholder. An empty array passes every index.
 */
using calnera.processing.data;

namespace calnera.analysis.segmentation.creators.thresholding
{
    class AndThresholder : IThresholder
    {
        IThresholder[] thresholders;

        public AndThresholder(IThresholder[] thresholders)
        {
            this.thresholders = thresholders;
        }

        public void Init(ProcessingBlock block)
        {
            foreach(var thr in this.thresholders)
                thr.Init(block);
        }

        public bool Valid(int index)
        {
            foreach (var thr in this.thresholders)
                if (!thr.Valid(index))
                    return false;
            return true;
        }
    }
}
