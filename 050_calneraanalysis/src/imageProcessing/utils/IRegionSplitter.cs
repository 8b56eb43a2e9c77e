using System.Linq;
using calnera.analysis.core;

namespace calnera.analysis.imageProcessing.utils
{
    /// <summary>
    /// Interface for splitting a region.
    /// </summary>
    public interface IRegionSplitter
    {
        /// <summary>
        /// The original region.
        /// </summary>
        ImageRegion Region { get; }
        /// <summary>
        /// The maximum number of processors, that can process the split region.
        /// A region that can not be split in different parts for parallel processing 
        /// must have '1' as the max number.
        /// </summary>
        int MaximumParallelProcessorCount { get; }
        /// <summary>
        /// The number of splits of the given region.
        /// </summary>
        int SplitCount { get; } 		
        /// <summary>
        /// Get the numer of split regions in the specified dimension: X=x, Y=y, Z=z
        /// </summary>
        /// <param name="dim">0 = x, 1 = y, 2 = z</param>
        int Splits(int dim);
        /// <summary>
        /// Split region from linear index.
        /// </summary>
        ImageRegion GetSplit(int i);
        /// <summary>
        /// Split region from x,y,z index.
        /// </summary>
        ImageRegion GetSplit(int xi, int yi, int zi);
    }
}
