using System;
using calnera.analysis.binaryImageToImage.filters;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing.data;
using calnera.processing.execution;

namespace calnera.analysis.binaryImageToImage.processing;

/// <summary>
/// A processor that applies a BinaryImageToImageFilter to image data.
/// </summary>
public class BinaryImageToImageProcessor : BaseProcessor
{
    #region Fields

    /// <summary>
    /// The filter to use for processing.
    /// </summary>
    public BinaryImageToImageFilter Filter;

    /// <summary>
    /// The input storage.
    /// </summary>
    public VoxelStorage InputStorage;

    /// <summary>
    /// The output storage.
    /// </summary>
    public VoxelStorage OutputStorage;

    /// <summary>
    /// The input1 channel.
    /// </summary>
    public ChannelIdentifier Input1Channel;

    /// <summary>
    /// The input2 channel.
    /// </summary>
    public ChannelIdentifier Input2Channel;

    /// <summary>
    /// The output channel.
    /// </summary>
    public ChannelIdentifier OutputChannel;

    /// <summary>
    /// Indicates whether to calculate preview data.
    /// </summary>
    public bool CalculatePreview = false;

    /// <summary>
    /// The preview result
    /// </summary>
    public PreviewResult PreviewResult;

    /// <summary>
    /// Gatherer to calculate min and max values of output channel.
    /// </summary>
    public MinMaxGatherer? MinMaxGatherer = null;

    #endregion

    #region Public Methods

    /// <summary>
    /// Gets the processing properties derived from the filter and storage pixel size/type.
    /// </summary>
    public override ProcessingProperties ProcessingProperties => 
        Filter.ProcessingProperties(InputStorage.Extent.PixelSize, InputStorage.Extent.PixelType);

    /// <summary>
    /// Returns the expected work amount for the given extent.
    /// </summary>
    /// <param name="extent">The processing extent.</param>
    /// <param name="step">The step info.</param>
    /// <returns>Expected work amount.</returns>
    public override double RequiredWorkAmount(Extent extent, int step) => 
        Filter.RequiredWorkAmount(extent, step);

    /// <summary>
    /// Prepares processing by delegating to the filter's PrepareChannel.
    /// </summary>
    /// <param name="extent">The extent.</param>
    /// <param name="monitor">The progress monitor.</param>
    /// <returns>The operation result.</returns>
    public override OperationResult Prepare(Extent extent, IProgressMonitor monitor) => 
        Filter.PrepareChannel(InputStorage, extent, Input1Channel, Input2Channel, ProcessingFlags, monitor);

    /// <summary>
    /// Prepares processing for a given frame by delegating to the filter's PrepareFrame.
    /// </summary>
    /// <param name="extent">The extent.</param>
    /// <param name="frame">The frame number.</param>
    /// <param name="monitor">The progress monitor.</param>
    /// <returns>The operation result.</returns>
    public override OperationResult PrepareFrame(Extent extent, int frame, IProgressMonitor monitor) =>
        Filter.PrepareFrame(InputStorage, extent, Input1Channel, Input2Channel, frame, ProcessingFlags, monitor);

    /// <summary>
    /// Prepares the blocks for processing.
    /// </summary>
    /// <param name="blocks">The array of blocks to prepare.</param>
    /// <param name="monitor">The progress monitor.</param>
    /// <returns>The operation result.</returns>
    public override OperationResult PrepareBlocks(Block[,,] blocks, IProgressMonitor monitor)
    {
        // Sets the filter's thread limit before Initialize, so that initialization already sees
        // the per-block limit. FinishBlocks puts it back to -1.
        Filter.MaximumNumberOfThreads = GetAvailableNumberOfThreadsPerBlock();
        Filter.Initialize(InputStorage.Extent.PixelSize, InputStorage.Extent.PixelType);
        return monitor.Result();
    }

    /// <summary>
    /// Processes a block whether in preview or single calculation mode.
    /// </summary>
    /// <param name="block">The block to process.</param>
    /// <param name="monitor">The progress monitor.</param>
    /// <returns>The operation result.</returns>
    public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor)
    {
        // The CalculatePreview flag alone decides between storage output and preview layers. In
        // preview mode OutputStorage and MinMaxGatherer are not used.
        if (CalculatePreview)
        {
            return Preview(block, monitor);
        }
        else
        {
            return Process(block, monitor);
        }
    }

    /// <summary>
    /// Processes a block by reading input, invoking the filter, and writing the output.
    /// </summary>
    /// <param name="block">The block to process.</param>
    /// <param name="monitor">The progress monitor.</param>
    /// <returns>The operation result.</returns>
    protected OperationResult Process(Block block, IProgressMonitor monitor)
    {
        // The 10 units split as 1 for reading input 1, 1 for input 2, 8 for the filter and 1 for
        // writing. When no second input is read, that unit is never reported.
        monitor.BeginTask("Process block", 10);
        var inputBlock1 = VoxelDataLoader.ReadBlock(
            InputStorage, 
            null, 
            block, 
            Input1Channel, 
            ProcessingProperties, 
            new SubProgressMonitor(monitor, 1));
            
        // A null block is treated the same as a cancellation, so a failed read shows up as
        // Canceled, not as an error.
        if (inputBlock1 is null || monitor.IsCanceled)
        {
            return OperationResult.Canceled();
        }

        ProcessingBlock? inputBlock2 = null;
        // The second input is read only when the filter asks for it. Otherwise null is passed to
        // Run, whatever Input2Channel holds.
        if (Filter.NeedsSecondInput)
        {
            inputBlock2 = VoxelDataLoader.ReadBlock(
                InputStorage, 
                null, 
                block, 
                Input2Channel, 
                ProcessingProperties, 
                new SubProgressMonitor(monitor, 1));
                
            if (inputBlock2 is null || monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
        }

        var outputBlock = VoxelDataLoader.InitOutputBlock(OutputStorage, block, OutputChannel);
        OperationResult result = OperationResult.Ok();        
        
        // Memory hint sized to the block being processed: bytes per voxel during processing times
        // the block's voxel count. For example, 16 bytes per voxel over a 256×256×64 block is 16 ×
        // 4,194,304 = 67,108,864 bytes.
        long blockMemorySize = ProcessingProperties.OverallVoxelSizeDuringProcessing * inputBlock1.Volume;
        //force GC in case, last block did not finish its clean-up yet.
        GC.Collect();
        // Pressure added here must be removed by exactly the same amount, so the finally block
        // below reuses blockMemorySize rather than recomputing it.
        GC.AddMemoryPressure(blockMemorySize);
        
        try

        {
            result += Filter.Run(inputBlock1, inputBlock2, outputBlock, new SubProgressMonitor(monitor, 8));
            
            // On a failed filter result nothing is written for this block, which leaves the output
            // channel untouched there.
            if (!result.IsOk)
                return result;

            WriteBlock(InputStorage, OutputStorage, outputBlock, new SubProgressMonitor(monitor, 1));
        }
        finally
        {
            // Keeps the buffers reachable until the filter and the write have finished, so the
            // collector cannot reclaim them while the block is in use.
            GC.KeepAlive(inputBlock1);
            GC.KeepAlive(inputBlock2);
            GC.KeepAlive(outputBlock);
            
            // Runs on every exit path after the pressure was added, including an early return on a
            // failed filter result, so the pressure stays balanced.
            GC.RemoveMemoryPressure(blockMemorySize);
        }
        return result + monitor.Result();
    }

    /// <summary>
    /// Processes a preview block.
    /// </summary>
    /// <param name="block">The block to process.</param>
    /// <param name="monitor">The progress monitor.</param>
    /// <returns>The operation result.</returns>
    protected OperationResult Preview(Block block, IProgressMonitor monitor)
    {
        monitor.BeginTask("Process block", 10);
        OperationResult result = OperationResult.Ok();
        var inputBlock1 = VoxelDataLoader.ReadBlock(
            InputStorage, 
            null, 
            block, 
            Input1Channel, 
            ProcessingProperties, 
            new SubProgressMonitor(monitor, 1));
            
        if (inputBlock1 is null || monitor.IsCanceled)
        {
            return OperationResult.Canceled();
        }

        ProcessingBlock? inputBlock2 = null;
        if (Filter.NeedsSecondInput)
        {
            inputBlock2 = VoxelDataLoader.ReadBlock(
                InputStorage, 
                null, 
                block, 
                Input2Channel, 
                ProcessingProperties, 
                new SubProgressMonitor(monitor, 1));
                
            if (inputBlock2 is null || monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
        }

        var previewDescriptions = Filter.PreviewLayerDescriptions;
        // The preview block follows the layout of Input1Channel and gets one layer per preview
        // description, so the filter must fill exactly that many layers.
        var previewBlock = VoxelDataLoader.InitPreviewBlock(InputStorage, block, Input1Channel, previewDescriptions.Length);
        
        // Same memory accounting as Process, based on the volume of the first input only.
        long blockMemorySize = ProcessingProperties.OverallVoxelSizeDuringProcessing * inputBlock1.Volume;
        //force GC in case, last block did not finish its clean-up yet.
        GC.Collect();
        GC.AddMemoryPressure(blockMemorySize);
        
        try
        {
            result += Filter.RunPreview(inputBlock1, inputBlock2, previewBlock, new SubProgressMonitor(monitor, 8));
            if (!result.IsOk) return result;

            // Layers are copied into PreviewResult only after RunPreview succeeded.
            ProcessingPreviewUtils.WriteIntoPreviewBlock(PreviewResult, Input1Channel, previewDescriptions, previewBlock, new SubProgressMonitor(monitor, 1));
        }
        finally
        {
            GC.KeepAlive(inputBlock1);
            GC.KeepAlive(inputBlock2);
            GC.KeepAlive(previewBlock);
            
            GC.RemoveMemoryPressure(blockMemorySize);
        }
        
        return result + monitor.Result();
    }

    /// <summary>
    /// Writes the processed block data to the output storage.
    /// </summary>
    /// <param name="inputStorage">The input storage (to compute offset).</param>
    /// <param name="outputStorage">The output storage.</param>
    /// <param name="block">The processed block.</param>
    /// <param name="monitor">The progress monitor.</param>
    protected void WriteBlock(VoxelStorage inputStorage, VoxelStorage outputStorage, ProcessingBlock block, IProgressMonitor monitor)
    {
        // Each plane costs one unit. When min/max gathering is on, the total doubles so the
        // gatherer can report SizeZ more units after the writing loop.
        monitor.BeginTask(
            "Writing planes", 
            MinMaxGatherer is null ? block.Bounds.SizeZ : block.Bounds.SizeZ * 2);
        
        // Block bounds are in input-storage coordinates. Shifting by the difference of the cropped
        // origins maps them into output-storage coordinates. For example, output X1 = 10 and input
        // X1 = 4 give offsetX = 6.
        var offsetX = outputStorage.Extent.CroppedBounds.X1 - inputStorage.Extent.CroppedBounds.X1;
        var offsetY = outputStorage.Extent.CroppedBounds.Y1 - inputStorage.Extent.CroppedBounds.Y1;
        var offsetZ = outputStorage.Extent.CroppedBounds.Z1 - inputStorage.Extent.CroppedBounds.Z1;
        var offsetT = outputStorage.Extent.CroppedBounds.T1 - inputStorage.Extent.CroppedBounds.T1;
        
        var region = new System.Drawing.Rectangle(
            block.Bounds.X1 + offsetX, 
            block.Bounds.Y1 + offsetY, 
            block.Bounds.SizeX, 
            block.Bounds.SizeY);

        // The buffer holds whole XY planes back to back, so plane k starts at k × SizeX × SizeY.
        // For example, a 100×50 block puts plane 2 at offset 10,000.
        int layerSize = block.Bounds.SizeX * block.Bounds.SizeY;
        
        Bounds4D outputDataBounds = VoxelStorageUtil.GetUsableDataBoundsForChannel(OutputStorage, OutputChannel);

        var frame = block.Bounds.T + offsetT;

        int startOffset = 0;
        // z runs in output coordinates, and startOffset still advances for planes that fall
        // outside the usable bounds, so later planes read from the right place in the buffer.
        for (int z = block.Bounds.Z1 + offsetZ; z <= block.Bounds.Z2 + offsetZ; z++)
        {
            // Planes outside the output channel's usable Z range are skipped rather than written.
            if (z >= outputDataBounds.Z1 && z <= outputDataBounds.Z2)
                OutputStorage.WriteChannelData(block.Buffer, startOffset, region, frame, z, OutputChannel, null);
            startOffset += layerSize;
            // Cancelling stops the writing after the current plane. The planes already written
            // stay, and min/max gathering is skipped for this block.
            if (monitor.IsCanceled)
            {
                return;
            }
            monitor.Worked();
        }

        // Min/max is gathered from the block buffer only after all its planes were written.
        if (MinMaxGatherer is not null)
            MinMaxGatherer.Gather(block, OutputChannel, new SubProgressMonitor(monitor, block.Bounds.SizeZ));
    }

    /// <summary>
    /// Finishes block processing by releasing filter resources and resetting thread limit.
    /// </summary>
    /// <param name="blocks">The array of blocks that were prepared.</param>
    /// <param name="cleanUpOnly">Indicates whether to perform only cleanup.</param>
    /// <param name="monitor">The progress monitor.</param>
    /// <returns>The operation result.</returns>
    public override OperationResult FinishBlocks(Block[,,] blocks, bool cleanUpOnly, IProgressMonitor monitor)
    {
        Filter.Release();
        // -1 marks the thread limit as unset, undoing the value applied in PrepareBlocks.
        Filter.MaximumNumberOfThreads = -1; // Reset thread limit
        return monitor.Result();
    }

    /// <summary>
    /// Finishes processing for a given frame.
    /// </summary>
    /// <param name="extent">The extent.</param>
    /// <param name="frame">The frame number.</param>
    /// <param name="cleanUpOnly">Indicates whether only cleanup is needed.</param>
    /// <param name="monitor">The progress monitor.</param>
    /// <returns>The operation result.</returns>
    public override OperationResult FinishFrame(Extent extent, int frame, bool cleanUpOnly, IProgressMonitor monitor)
    {
        Filter.FinishFrame(Input1Channel, Input2Channel, frame);
        return monitor.Result();
    }

    /// <summary>
    /// Finishes processing for the channel by releasing filter resources.
    /// </summary>
    /// <param name="extent">The extent.</param>
    /// <param name="cleanUpOnly">Indicates whether only cleanup is needed.</param>
    /// <param name="monitor">The progress monitor.</param>
    /// <returns>The operation result.</returns>
    public override OperationResult Finish(Extent extent, bool cleanUpOnly, IProgressMonitor monitor)
    {
        Filter.FinishChannel(Input1Channel, Input2Channel);
        return monitor.Result();
    }

    #endregion
}
