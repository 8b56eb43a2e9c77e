/*
 * One unit of work: a region of one frame plus a plane-wise choice, all fixed at construction;
 * only Result stays writable.
 */
using calnera.analysis.core;

namespace calnera.analysis.imageProcessing.processing
{
    public class Block
    {
        public ImageRegion Region { get; }
        public int Frame { get; }
        public OperationResult Result;
        public bool PerformPlaneWise { get; }

        public long Volume => Region.Volume;

        public Block(ImageRegion region, int frame, bool planewise)
        {
            Region = region;
            Frame = frame;
            PerformPlaneWise = planewise;
        }
    }
}
