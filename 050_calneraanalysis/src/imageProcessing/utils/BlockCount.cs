/*
 * Pairs a parallel processor limit with a minimum block count stored as a long.
 */
namespace calnera.analysis.imageProcessing.utils
{
    public struct BlockCount
    {
        public int MaxParallelProcessorCount;
        public long MinimumBlockCount;
    }
}
