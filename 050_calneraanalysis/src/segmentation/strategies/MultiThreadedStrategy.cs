/*
 * Decides whether a segmentation must be tiled, splits each frame into blocks, and runs labeling
 * and publishing for those blocks in parallel. SplitFrame sets how many blocks may run at once and
 * how many threads each block's labeler, creator and publisher may use, storing the second value
 * in m_numberOfThreadsPerBlock. Initialize and LabelBlocks read that field later, so they see
 * whatever the most recent split stored, or 1 before any split. Tiling and splitting both grow the
 * kernel by the merger's overlap on each side, so blocks carry enough border for the later merge.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.processing.execution;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace calnera.analysis.segmentation.strategies
{
    public class MultiThreadedStrategy : Strategy
    {
        /// <summary>
        /// Threads each block's workers may use; starts at 1 and is recalculated by SplitFrame from
        /// the processor count.
        /// </summary>
        protected int m_numberOfThreadsPerBlock = 1;

        protected override void Initialize(SegmentationRequest request, Extent workingExtent, bool isTiled)
        {
            // Apply number of threads per block. If no tiling is done, allow all processors.
            request.Labeler.MaximumNumberOfThreads = isTiled ? this.m_numberOfThreadsPerBlock : -1;
            // The base is always told to tile; only the labeler's thread limit above depends on
            // the real isTiled value.
            base.Initialize(request, workingExtent, true);
        }

        protected override bool IsTilingRequired(SegmentationRequest request, Extent workingExtent)
        {
            // A reason the base class finds for tiling wins before any block estimate is made.
            if (base.IsTilingRequired(request, workingExtent))
                return true;
            var processingProperties = request.ProcessingProperties(workingExtent);
            // Overlap the merger needs between neighbouring blocks, measured on the whole input
            // extent.
            int overlap = request.Merger.GetMinimalOverlap(request.Input.InputVoxelStorage.Extent,
                request.Input.InputVoxelStorage);
            var kernelProcessingProperties = new ProcessingProperties(processingProperties);
            // Each kernel side grows by the overlap on both ends; for example a 5x5x5 kernel with
            // overlap 3 becomes 11x11x11.
            kernelProcessingProperties.Kernel = new KernelSize(
                kernelProcessingProperties.Kernel.SizeX + 2 * overlap,
                kernelProcessingProperties.Kernel.SizeY + 2 * overlap,
                kernelProcessingProperties.Kernel.SizeZ + 2 * overlap);

            // Work goes plane by plane if forced, if the kernel lacks 3D support, or if the extent
            // is not a volume.
            var performPlaneWise = this.PerformPlaneWise || !kernelProcessingProperties.Supports3D || !workingExtent.IsVolume;
            var blockCount = new BlockCount();
            if (performPlaneWise)
            {
                blockCount = RegionSplitter.EstimateBlockCount(workingExtent.CroppedBounds.SizeX, workingExtent.CroppedBounds.SizeY, kernelProcessingProperties, Memory.AvailableProcessors(), 1);
            }
            else
            {
                blockCount = RegionSplitter.EstimateBlockCount(workingExtent.CroppedBounds.SizeX, workingExtent.CroppedBounds.SizeY, workingExtent.CroppedBounds.SizeZ, kernelProcessingProperties, Memory.AvailableProcessors(), 1);
            }

            // Tiling is needed only when even the smallest estimate calls for more than one block.
            return blockCount.MinimumBlockCount > 1;
        }

        protected override IRegionSplitter SplitFrame(SegmentationRequest request, Extent workingExtent, int frame)
        {
            // The available processor count drives the splitter and the per-block thread budget
            // below.
            int processorCount = calnera.analysis.utils.Memory.AvailableProcessors();
            var processingProperties = request.ProcessingProperties(workingExtent);
            var performPlaneWise = this.PerformPlaneWise || !processingProperties.Supports3D || !workingExtent.IsVolume;
            int overlap = request.Merger.GetMinimalOverlap(request.Input.InputVoxelStorage.Extent,
                request.Input.InputVoxelStorage);
            var kernelProcessingProperties = new ProcessingProperties(processingProperties);
            // Same overlap-widened kernel as in IsTilingRequired, so the estimate and the actual
            // split agree.
            kernelProcessingProperties.Kernel = new KernelSize(
                kernelProcessingProperties.Kernel.SizeX + 2 * overlap,
                kernelProcessingProperties.Kernel.SizeY + 2 * overlap,
                kernelProcessingProperties.Kernel.SizeZ + 2 * overlap);
            var blocker = new RegionSplitter(workingExtent.ToImageRegion(), kernelProcessingProperties, processorCount, performPlaneWise);

            this.MaximumNumberOfThreads = blocker.MaximumParallelProcessorCount;
            // Processors are shared evenly among the blocks that run at once, with at least one
            // each; 16 processors and 4 parallel blocks give 4 threads per block.
            this.m_numberOfThreadsPerBlock = Math.Max(1, processorCount / this.MaximumNumberOfThreads);

            return blocker;
        }

        protected override OperationResult LabelBlocks(SegmentationBlock[,,] blocks, Extent workingExtent, calnera.ImageAbstraction.IProgressMonitor monitor)
        {
            OperationResult result = OperationResult.Ok();
            object lockObject = new object();

            // All blocks are taken to share one request, so the array must hold at least one
            // block.
            var request = blocks[0, 0, 0].Request;
            var inputStorage = request.Input.InputVoxelStorage;
            var labelBlockAmount = this.GetLabelBlockAmount(request, workingExtent);
            var objectPublishingAmount = request.Publisher.RequiredWorkAmount(workingExtent, 0);
            // Both limits are put back to -1, meaning no limit, in the finally block, even when
            // the loop fails or is canceled.
            request.Creator.MaximumNumberOfThreads = this.m_numberOfThreadsPerBlock;
            request.Publisher.MaximumNumberOfThreads = this.m_numberOfThreadsPerBlock;

            // Each block reports its labeling and then its publishing work, so the total is the
            // block count times the sum of both.
            monitor.BeginTask("Process blocks", blocks.Length * (labelBlockAmount + objectPublishingAmount));
            int dimX = blocks.GetLength(0);
            int dimY = blocks.GetLength(1);
            int dimZ = blocks.GetLength(2);
            int total = dimX * dimY * dimZ;

            Action<int, ParallelLoopState> operation = delegate (int index, ParallelLoopState state)
            {
                if (state.IsStopped) return;
                // The flat loop index is turned back into 3D coordinates with x varying fastest;
                // in a 3x2x2 grid, index 7 gives x=1, y=0, z=1.
                int x = index % dimX;
                int y = (index / dimX) % dimY;
                int z = (index / (dimX * dimY));

                var block = blocks[x, y, z];

                // The sub-monitors share lockObject, so parallel blocks report to the one monitor
                // in turn.
                OperationResult localResult = block.Process(new MultiThreadedSubProgressMonitor(lockObject, monitor, state, labelBlockAmount));
                if (state.IsStopped) return;
                // The first failing block records its result and stops the loop; the IsStopped
                // checks let other blocks skip their remaining work.
                if (localResult.IsOk == false)
                {
                    result = localResult;
                    state.Stop();
                    return;
                }
                // A block is published only after it was labeled, and both results are combined.
                localResult = localResult + this.PublishBlock(block, workingExtent, true, new MultiThreadedSubProgressMonitor(lockObject, monitor, state, objectPublishingAmount));
                if (state.IsStopped) return;
                if (localResult.IsOk == false)
                {
                    result = localResult;
                    state.Stop();
                }
            };
            try
            {
                Parallel.For(0, total, CurrentParallelOptions(monitor.Token), operation);
            }
            catch (OperationCanceledException)
            {
                // Cancellation through the monitor's token ends the loop and is reported as
                // Canceled rather than as an error.
                return OperationResult.Canceled();
            }
            finally
            {
                request.Creator.MaximumNumberOfThreads = -1;
                request.Publisher.MaximumNumberOfThreads = -1;
            }
            return result;
        }
    }
}
