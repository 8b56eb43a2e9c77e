/*
 * Drives an IProcessor through one run. It decides whether the cropped extent must be tiled and
 * processed plane-wise and writes those choices into the processor's flags. It then calls Prepare,
 * then PrepareFrame, the block phase and FinishFrame for each time point, and finally Finish. Each
 * phase gets a SubProgressMonitor sized from the processor's RequiredWorkAmount for step numbers 1
 * to 7. Results are combined with +=, the first result that is not ok ends the run, and finally
 * blocks still call the matching finish hooks.
 */
using System;
using System.Collections.Generic;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using Newtonsoft.Json;

namespace calnera.analysis.imageProcessing.strategies
{
    public class Strategy : BaseProcessingStep
    {
        [JsonProperty]
        public int MaxTileWidth { get; set; } = int.MaxValue;

        protected bool m_performPlaneWise;

        [JsonProperty]
        public bool PerformPlaneWise
        {
            get => m_performPlaneWise;
            set
            {
                if (PerformPlaneWise == value)
                    return;
                m_performPlaneWise = value;
            }
        }

        /// <summary>
        /// Handed to the processor on each run; -1 leaves threads per block uncapped.
        /// </summary>
        protected virtual int MaximumNumberOfThreadsPerBlock => -1;

        public override double RequiredWorkAmount(Extent extent, int step)
        {
            // A strategy reports a flat 1 for any step; Run sizes progress from the processor's
            // own amounts instead.
            return 1.0;
        }

        public OperationResult Run(IProcessor processor, Extent extent, ProcessingFlags flags, IProgressMonitor monitor)
        {
            if (extent == null)
                throw new ArgumentNullException(nameof(extent));
            if (monitor == null)
                throw new ArgumentNullException(nameof(monitor));
            // Step numbers: 1 is Prepare, 2 is PrepareFrame, 3 to 5 are the block phase, 6 is
            // FinishFrame and 7 is Finish.
            double amountInit = processor.RequiredWorkAmount(extent, 1);
            double amountFrameInit = processor.RequiredWorkAmount(extent, 2);
            double amountBlockwise = processor.RequiredWorkAmount(extent, 3) + processor.RequiredWorkAmount(extent, 4) + processor.RequiredWorkAmount(extent, 5);
            double amountFrameFinish = processor.RequiredWorkAmount(extent, 6);
            double amountFinish = processor.RequiredWorkAmount(extent, 7);
            // Frame phases count once per time point; with the base defaults only step 4 is 1, so
            // SizeT 3 gives a total of 3.
            monitor.BeginTask("Processing time points", amountInit + extent.CroppedBounds.SizeT * (amountFrameInit + amountBlockwise + amountFrameFinish) + amountFinish);
            // A processor without 3D support always runs plane-wise, whatever PerformPlaneWise
            // says.
            bool planeWise = PerformPlaneWise || !processor.ProcessingProperties.Supports3D;
            bool useTiling = IsTilingRequired(processor, extent);
            // Without tiling there is no splitter, and RunCore uses one block for the whole
            // extent.
            IRegionSplitter splitter = useTiling ? SplitFrame(processor, extent) : null;
            processor.MaximumNumberOfThreadsPerBlock = MaximumNumberOfThreadsPerBlock;
            if (useTiling)
                flags |= ProcessingFlags.Tiled;
            if (planeWise)
                flags |= ProcessingFlags.PlaneWise;
            processor.ProcessingFlags = flags;

            OperationResult result = OperationResult.Ok();
            try
            {
                // If Prepare fails, no frame runs, but Finish still runs in the outer finally with
                // cleanUpOnly true.
                result = processor.Prepare(extent, new SubProgressMonitor(monitor, amountInit, SubProgressMonitorStyles.SuppressSubTaskLabel));
                if (!result.IsOk)
                    return result;
                for (int frame = extent.CroppedBounds.T1; frame <= extent.CroppedBounds.T2; frame++)
                {
                    try
                    {
                        result += processor.PrepareFrame(extent, frame, new SubProgressMonitor(monitor, amountFrameInit));
                        if (!result.IsOk)
                            return result;
                        result += RunCore(processor, extent, frame, splitter, new SubProgressMonitor(monitor, amountBlockwise));
                        if (!result.IsOk)
                            return result;
                    }
                    finally
                    {
                        // Runs even when PrepareFrame or the block phase failed or threw, so every
                        // frame that started gets its finish call.
                        result += processor.FinishFrame(extent, frame, !result.IsOk, new SubProgressMonitor(monitor, amountFrameFinish));
                    }
                    if (!result.IsOk)
                        return result;
                }
            }
            finally
            {
                result += processor.Finish(extent, !result.IsOk, new SubProgressMonitor(monitor, amountFinish));
            }
            return result;
        }

        protected virtual bool IsTilingRequired(IProcessor processor, Extent extent)
        {
            var props = processor.ProcessingProperties;
            if (PerformPlaneWise || !processor.ProcessingProperties.Supports3D)
            {
                // A plane-wise run over more than one z plane always tiles.
                if (extent.CroppedBounds.SizeZ > 1)
                    return true;
            }
            // Any axis longer than MaxTileWidth forces tiling, e.g. width 4096 with MaxTileWidth
            // 2048.
            if (extent.CroppedBounds.SizeX > MaxTileWidth)
                return true;
            if (extent.CroppedBounds.SizeY > MaxTileWidth)
                return true;
            if (extent.CroppedBounds.SizeZ > MaxTileWidth)
                return true;

            int maxVoxel = props.MaximumVoxelSizeDuringProcessing;
            int overallVoxel = props.OverallVoxelSizeDuringProcessing;
            long volume = extent.CroppedBounds.Volume;
            long availableMemory = Memory.AvailableMemory();
            // Take 100,000,000 voxels at an overall voxel size of 8: that gives 800,000,000, which
            // forces tiling if it exceeds Memory.AvailableMemory(). The largest voxel size is
            // checked the same way against Memory.MaxInternalBlockSize().
            if (volume * overallVoxel > availableMemory)
                return true;
            long availableCache = Memory.MaxInternalBlockSize();
            if (volume * maxVoxel > availableCache)
                return true;
            return false;
        }

        protected virtual IRegionSplitter SplitFrame(IProcessor processor, Extent extent)
        {
            var props = processor.ProcessingProperties;
            bool planeWise = PerformPlaneWise || !processor.ProcessingProperties.Supports3D;
            // The splitter gets the same plane-wise rule as Run, plus the MaxTileWidth limit.
            return new RegionSplitter(extent.ToImageRegion(), props, 1, planeWise, MaxTileWidth, 1);
        }

        protected virtual OperationResult RunCore(IProcessor processor, Extent extent, int frame, IRegionSplitter splitter, IProgressMonitor monitor)
        {
            var amountPrepareBlocks = processor.RequiredWorkAmount(extent, 3);
            var amountProcess = processor.RequiredWorkAmount(extent, 4);
            var amountFinishBlocks = processor.RequiredWorkAmount(extent, 5);
            // The block phase's monitor is divided among steps 3, 4 and 5 in the proportions the
            // processor reports.
            monitor.BeginTask(amountPrepareBlocks + amountProcess + amountFinishBlocks);

            Block[,,] blocks;
            if (splitter == null)
            {
                bool planeWise = PerformPlaneWise || !processor.ProcessingProperties.Supports3D;
                blocks = new Block[,,] { { { new Block(extent.ToImageRegion(), frame, planeWise) } } };
            }
            else
            {
                blocks = InitializeBlocks(processor, extent, frame, splitter);
            }
            OperationResult result = OperationResult.Ok();
            try
            {
                // If PrepareBlocks or block processing is not ok, FinishBlocks in the finally
                // still runs, with cleanUpOnly true.
                result = processor.PrepareBlocks(blocks, new SubProgressMonitor(monitor, amountPrepareBlocks));
                if (!result.IsOk)
                    return result;
                result += ProcessBlocks(processor, blocks, new SubProgressMonitor(monitor, amountProcess));
                if (!result.IsOk)
                    return result;
            }
            finally
            {
                result += processor.FinishBlocks(blocks, !result.IsOk, new SubProgressMonitor(monitor, amountFinishBlocks));
            }
            return result;
        }

        protected Block[,,] InitializeBlocks(IProcessor processor, Extent extent, int frame, IRegionSplitter splitter)
        {
            // Splits(0), Splits(1) and Splits(2) give the tile counts along x, y and z, so 2, 3
            // and 1 yield six blocks.
            int splitsX = splitter.Splits(0);
            int splitsY = splitter.Splits(1);
            int splitsZ = splitter.Splits(2);
            var blocks = new Block[splitsX, splitsY, splitsZ];
            bool planeWise = PerformPlaneWise || !processor.ProcessingProperties.Supports3D;
            for (int z = 0; z < splitsZ; z++)
            {
                for (int y = 0; y < splitsY; y++)
                {
                    for (int x = 0; x < splitsX; x++)
                    {
                        var region = splitter.GetSplit(x, y, z);
                        blocks[x, y, z] = new Block(region, frame, planeWise);
                    }
                }
            }
            return blocks;
        }

        protected virtual OperationResult ProcessBlocks(IProcessor processor, Block[,,] blocks, IProgressMonitor monitor)
        {
            OperationResult result = OperationResult.Ok();
            // A pull processor receives the lazy block sequence, the block count and the whole
            // monitor. Otherwise the blocks run one after another with one progress unit each.
            if (processor is IPullProcessor pullProcessor)
            {
                result += pullProcessor.ProcessBlocks(GetBlocksAsEnumerable(blocks), blocks.Length, monitor);
            }
            else
            {
                monitor.BeginTask("Processing blocks", blocks.Length);
                foreach (var block in GetBlocksAsEnumerable(blocks))
                {
                    result += processor.ProcessBlock(block, new SubProgressMonitor(monitor, 1));
                    // The first failing block stops the loop, so later blocks are skipped and Done
                    // is not called.
                    if (!result.IsOk)
                        return result;
                }
            }
            monitor.Done();
            return result;
        }

        protected virtual IEnumerable<Block> GetBlocksAsEnumerable(Block[,,] blocks)
        {
            // Yields with x varying slowest and z fastest, unlike the z-outer fill order in
            // InitializeBlocks; both the sequential loop and a pull processor see this order.
            for (int x = 0; x < blocks.GetLength(0); x++)
                for (int y = 0; y < blocks.GetLength(1); y++)
                    for (int z = 0; z < blocks.GetLength(2); z++)
                    {
                        yield return blocks[x, y, z];
                    }
        }
    }
}
