/*
 * A processor that receives its blocks as an enumerable sequence, with a separate block count and
 * a progress monitor.
 */
using System.Collections.Generic;

namespace calnera.analysis.imageProcessing.processing
{
    public interface IPullProcessor
    {
        calnera.analysis.core.OperationResult ProcessBlocks(IEnumerable<Block> blocks, int blockCount, calnera.ImageAbstraction.IProgressMonitor monitor);
    }
}
