using System;

using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using calnera.processing.execution;

namespace calnera.analysis.imageProcessing.processing
{
    /// <summary>
    /// Each lifecycle method pairs with a ProcessorSteps constant: Init 0, Prepare 1, PrepareFrame
    /// 2, PrepareBlocks 3, ProcessBlock as RunBlock 4, FinishBlocks 5, FinishFrame 6, Finish 7,
    /// Release 8. Preparation and finishing calls come in matched pairs at the extent, frame and
    /// block levels, and the finishing calls take cleanUpOnly. The batch calls receive blocks as a
    /// three-dimensional array, while ProcessBlock takes them one at a time.
    /// MaximumNumberOfThreadsPerBlock is write-only, and RequiredSubsetAmount is a fraction where
    /// 1.0 means the whole chunk.
    /// </summary>
    public interface IProcessor : IProcessingStep
    {
        /// <summary>
        /// Gets the processing properties.
        /// </summary>
        ProcessingProperties ProcessingProperties { get; }

        /// <summary>
        /// Gets the processing flags. @see ProcessingFlag
        /// </summary>
        ProcessingFlags ProcessingFlags { get; set; }

        /// <summary>
        /// Sets the Max number of threads per block.
        /// </summary>
        int MaximumNumberOfThreadsPerBlock { set;}

        /// <summary>
        /// Gets the amount of the subset that is required for calculation.
        /// 1.0 means, that the complete subset/chunk is required.
        /// 0.5 means, that one half is completed. The amount can be used
        /// to provide a status of the processor.
        /// </summary>
        double RequiredSubsetAmount { get; }

        /// <summary>
        /// Initializes the processor for a given extent. 
        /// </summary>
        /// <param name="monitor">Progress monitor</param>
        OperationResult Init(Extent extent, IProgressMonitor monitor);

        /// <summary>
        /// Prepares the operation.
        /// </summary>
        OperationResult Prepare(Extent extent, IProgressMonitor monitor);

        /// <summary>
        /// Prepare a new frame.
        /// </summary>
        OperationResult PrepareFrame(Extent extent, int frame, IProgressMonitor monitor);

        /// <summary>
        /// Prepares the blocks.
        /// </summary>
        OperationResult PrepareBlocks(Block[,,] blocks, IProgressMonitor monitor);

        /// <summary>
        /// Process an indiviual block.
        /// </summary>
		OperationResult ProcessBlock(Block block, IProgressMonitor monitor);
        
        /// <summary>
        /// Cleans up a block.
        /// </summary>
        OperationResult FinishBlocks(Block[,,] blocks, bool cleanUpOnly, IProgressMonitor monitor);

        /// <summary>
        /// Finish a frame.
        /// </summary>
        OperationResult FinishFrame(Extent extent, int frame, bool cleanUpOnly, IProgressMonitor monitor);

        /// <summary>
        /// Finish all.
        /// </summary>
        OperationResult Finish(Extent extent, bool cleanUpOnly, IProgressMonitor monitor);

        /// <summary>
        /// Release.
        /// </summary>
        OperationResult Release(Extent extent, bool cleanUpOnly, IProgressMonitor monitor);
    }
}
