/*
 * Default implementation of the processor lifecycle that Strategy.Run drives. Every hook returns
 * OperationResult.Ok(), so subclasses override only the phases they need, and only ProcessBlock
 * must be written. The strategy writes ProcessingFlags before it calls the hooks, so the Runs
 * properties tell whether the current run is tiled, plane-wise or a preview. The cleanUpOnly
 * argument of the finish hooks is true when an earlier phase did not end ok.
 */
using System;
using calnera.analysis.core;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing.execution;

namespace calnera.analysis.imageProcessing.processing
{
    public abstract class BaseProcessor : BaseProcessingStep, IProcessor
    {
        public abstract ProcessingProperties ProcessingProperties { get; }

        public ProcessingFlags ProcessingFlags { get; set; }

        /// <summary>
        /// Each flag is tested on its own, so one run can be both tiled and plane-wise.
        /// </summary>
        public bool RunsTiled => ProcessingFlags.HasFlag(ProcessingFlags.Tiled);
        public bool RunsPlaneWise => ProcessingFlags.HasFlag(ProcessingFlags.PlaneWise);
        public bool RunsInPreviewMode => ProcessingFlags.HasFlag(ProcessingFlags.Preview);

        /// <summary>
        /// The strategy sets this before each run; zero or negative means no cap, as in
        /// GetAvailableNumberOfThreadsPerBlock.
        /// </summary>
        public int MaximumNumberOfThreadsPerBlock { get; set; }

        public virtual double RequiredSubsetAmount => 0.0;

        protected int GetAvailableNumberOfThreadsPerBlock()
        {
            if (MaximumNumberOfThreadsPerBlock <= 0)
                return Memory.AvailableProcessors();
            return Math.Min(MaximumNumberOfThreadsPerBlock, Memory.AvailableProcessors());
        }

        public virtual OperationResult Init(Extent extent, IProgressMonitor monitor)
        {
            return OperationResult.Ok();
        }

        public virtual OperationResult Prepare(Extent extent, IProgressMonitor monitor)
        {
            return OperationResult.Ok();
        }

        public virtual OperationResult PrepareFrame(Extent extent, int frame, IProgressMonitor monitor)
        {
            return OperationResult.Ok();
        }

        public virtual OperationResult PrepareBlocks(Block[,,] blocks, IProgressMonitor monitor)
        {
            return OperationResult.Ok();
        }

        /// <summary>
        /// Called once per block when the processor is not a pull processor; a result that is not
        /// ok stops the strategy from processing any further blocks of that frame.
        /// </summary>
        public abstract OperationResult ProcessBlock(Block block, IProgressMonitor monitor);

        public virtual OperationResult FinishBlocks(Block[,,] blocks, bool cleanUpOnly, IProgressMonitor monitor)
        {
            return OperationResult.Ok();
        }

        public virtual OperationResult FinishFrame(Extent extent, int frame, bool cleanUpOnly, IProgressMonitor monitor)
        {
            return OperationResult.Ok();
        }

        public virtual OperationResult Finish(Extent extent, bool cleanUpOnly, IProgressMonitor monitor)
        {
            return OperationResult.Ok();
        }

        public virtual OperationResult Release(Extent extent, bool cleanUpOnly, IProgressMonitor monitor)
        {
            return OperationResult.Ok();
        }
    }
}
