/*
 * Splits a frame into blocks sized from the available processors and the processor's properties,
 * then runs the blocks in parallel. IsTilingRequired first defers to the base rule and then asks
 * RegionSplitter for a block estimate. SplitFrame builds the splitter and records how many blocks
 * may run at once and how many threads each block gets. ProcessBlocks runs every block on a
 * Parallel.For, stops on the first failure it sees, and turns cancellation into a Canceled result.
 */
using System.Threading.Tasks;

using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.utils;
using calnera.ImageAbstraction;

namespace calnera.analysis.imageProcessing.strategies;

public class MultiThreadedStrategy : Strategy
{
    /// <summary>
    /// Stays 1 until SplitFrame has run; after that it holds the processor count divided by the
    /// splitter's parallel block count.
    /// </summary>
    private int m_numberOfThreadsPerBlock = 1;

    protected override int MaximumNumberOfThreadsPerBlock => m_numberOfThreadsPerBlock;

    protected override bool IsTilingRequired(IProcessor processor, Extent extent)
    {
        if (base.IsTilingRequired(processor, extent))
        {
            return true;
        }
        
        var properties = processor.ProcessingProperties;
        // Work is planned per plane when the strategy asks for it, when the processor cannot do
        // 3D, or when the extent is not a volume. In that case only the X and Y sizes feed the
        // estimate.
        var performPlaneWise = PerformPlaneWise || !properties.Supports3D || !extent.IsVolume;
        var blockCount = new BlockCount();
        if (performPlaneWise)
        {
            blockCount = RegionSplitter.EstimateBlockCount(extent.CroppedBounds.SizeX,
                                                           extent.CroppedBounds.SizeY,
                                                           properties,
                                                           Memory.AvailableProcessors(),
                                                           1);
        }
        else
        {
            blockCount = RegionSplitter.EstimateBlockCount(extent.CroppedBounds.SizeX,
                                                           extent.CroppedBounds.SizeY,
                                                           extent.CroppedBounds.SizeZ,
                                                           properties,
                                                           Memory.AvailableProcessors(),
                                                           1);
        }

        // A single block means the frame fits in one piece, so no tiling is needed.
        return blockCount.MinimumBlockCount > 1;
    }

    protected override IRegionSplitter SplitFrame(IProcessor processor, Extent extent)
    {
        var numberOfThreads = Memory.AvailableProcessors();
        var properties = processor.ProcessingProperties;
        var performPlaneWise = PerformPlaneWise || !properties.Supports3D || !extent.IsVolume;
        IRegionSplitter splitter;
        
        splitter = new RegionSplitter(extent.ToImageRegion(), 
                                      properties, 
                                      numberOfThreads,
                                      performPlaneWise,
                                      MaxTileWidth);
        
        // The threads are shared out with integer division. With 8 processors and 3 parallel
        // blocks, each block gets 8 / 3 = 2 threads.
        MaximumNumberOfThreads = splitter.MaximumParallelProcessorCount;
        m_numberOfThreadsPerBlock = numberOfThreads / MaximumNumberOfThreads;
        return splitter;
    }

    protected override OperationResult ProcessBlocks(IProcessor processor,
                                                     Block[,,] blocks,
                                                     IProgressMonitor monitor)
    {
        var result = OperationResult.Ok();
        
        var lockObject = new object();
        // Each block counts as one unit of work, so the task total equals the number of blocks.
        monitor.BeginTask("Processing blocks", blocks.Length);

        var dimX = blocks.GetLength(0);
        var dimY = blocks.GetLength(1);
        var dimZ = blocks.GetLength(2);

        var total = dimX * dimY * dimZ;
        
        try
        {
            // The options carry the monitor's token. Cancelling it makes Parallel.For throw
            // OperationCanceledException, which is caught below.
            Parallel.For(0, total, CurrentParallelOptions(monitor.Token), 
                         (index, state) =>
                         {
                             // Blocks that have not started yet are skipped once another iteration
                             // has called Stop.
                             if (state.IsStopped)
                             {
                                 return;
                             }

                             // The flat index is split back into coordinates with x varying
                             // fastest. With dimX = 3 and dimY = 2, index 7 gives x = 1, y = 0, z
                             // = 1.
                             var x = index % dimX;
                             var y = (index / dimX) % dimY;
                             var z = index / (dimX * dimY);

                             var block = blocks[x, y, z];
                             // Every block gets its own sub-monitor worth one unit. They all share
                             // lockObject and the loop state.
                             var res = processor.ProcessBlock(block,
                                 new MultiThreadedSubProgressMonitor(lockObject, monitor, state, 1));
                             
                             // A result that finishes after the loop was stopped is dropped, so it
                             // cannot overwrite the failure that stopped the loop.
                             if (state.IsStopped)
                             {
                                 return;
                             }

                             // A non-Ok result replaces the initial Ok and stops the loop. That
                             // result is what ProcessBlocks returns.
                             if (!res.IsOk)
                             {
                                 result = res;
                                 state.Stop();
                             }
                         });
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns Canceled whether or not some blocks had already finished.
            return OperationResult.Canceled();
        }

        return result;
    }
}
