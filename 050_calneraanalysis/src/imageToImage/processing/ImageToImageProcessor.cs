/*
 * Drives an ImageToImageFilter through BaseProcessor's block lifecycle, reading blocks from an
 * input storage and writing results to an output storage or, in preview mode, into a
 * PreviewResult. Prepare and PrepareFrame forward to the filter's channel and frame preparation,
 * and PrepareBlocks sets the thread budget and initializes the filter. ProcessBlock then runs each
 * block, while FinishBlocks, FinishFrame and Finish release the filter and its frame and channel
 * state. The filter's properties are always computed from the input storage's pixel size and type.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.analysis.runner;
using calnera.analysis.utils;

using System.Drawing;
using calnera.ImageAbstraction;
using calnera.processing.data;

namespace calnera.analysis.imageToImage.processing {

   public class ImageToImageProcessor : BaseProcessor, IImageToImageProcessor {

      public ImageToImageFilter Filter;
      public VoxelStorage InputStorage;
      public VoxelStorage OutputStorage;
      /// <summary>
      /// When true, ProcessBlock takes the preview path, which needs PreviewResult to be set.
      /// </summary>
      public bool CalculatePreview = false;
      public PreviewResult? PreviewResult;
      public ChannelIdentifier InputChannel { get; set; }
      public ChannelIdentifier OutputChannel { get; set; }

      public override calnera.processing.execution.ProcessingProperties ProcessingProperties => 
         Filter.ProcessingProperties(InputStorage.Extent.PixelSize, InputStorage.Extent.PixelType);

      public override double RequiredWorkAmount(Extent extent, int step) {
         return Filter.RequiredWorkAmount(extent, step);
      }

      public override OperationResult Prepare(Extent extent, IProgressMonitor monitor) {
         return Filter.PrepareChannel(InputStorage, extent, InputChannel, ProcessingFlags, monitor);
      }

      public override OperationResult PrepareFrame(Extent extent, int frame, IProgressMonitor monitor) {
         return Filter.PrepareFrame(InputStorage, extent, InputChannel, frame, ProcessingFlags, monitor);
      }

      public override OperationResult PrepareBlocks(Block[,,] blocks, IProgressMonitor monitor) {
         // The budget is set before Initialize, which is where the filter reserves its processor
         // thread limit.
         Filter.MaximumNumberOfThreads = GetAvailableNumberOfThreadsPerBlock();
         Filter.Initialize(InputStorage.Extent.PixelSize, InputStorage.Extent.PixelType);
         return monitor.Result();
      }

      public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor) {
         if (CalculatePreview) {
            return Preview(block, monitor);
         }
         return Process(block, monitor);
      }

      protected OperationResult Process(Block block, IProgressMonitor monitor) {
         // Ten units in total: one for reading, eight for the filter and the remaining one for
         // writing.
         monitor.BeginTask("Process block", 10);
         var result = OperationResult.Ok();
         ProcessingBlock? inputBlock = VoxelDataLoader.ReadBlock(InputStorage, block, InputChannel, ProcessingProperties, new SubProgressMonitor(monitor, 1));
         // A null block from the loader is reported the same way as a cancellation.
         if (inputBlock == null || monitor.IsCanceled) {
            return OperationResult.Canceled();
         }
         ProcessingBlock outputBlock = VoxelDataLoader.InitOutputBlock(OutputStorage, block, OutputChannel);
         // Estimated footprint: the per-voxel size during processing times the block volume, so a
         // size of 12 and a volume of 100000 give 1200000.
         long consumeMemory = ProcessingProperties.OverallVoxelSizeDuringProcessing * inputBlock.Volume;
         GC.Collect();
         // The pressure added here is removed in the finally block, so the two calls stay balanced
         // even when Run fails or throws.
         GC.AddMemoryPressure(consumeMemory);
         try {
            result += Filter.Run(inputBlock, outputBlock, new SubProgressMonitor(monitor, 8));
            if (!result.IsOk) {
               // When the filter fails, nothing is written to the output.
               return result;
            }
            WriteBlock(InputStorage, OutputStorage, outputBlock, new SubProgressMonitor(monitor));
         }
         finally {
            GC.KeepAlive(inputBlock); // ensure the buffer does not get collected before
            GC.KeepAlive(outputBlock); // ensure the buffer does not get collected before
            GC.RemoveMemoryPressure(consumeMemory);
         }
         return result + monitor.Result();
      }

      protected OperationResult Preview(Block block, IProgressMonitor monitor) {
         monitor.BeginTask("Process block", 10);
         var result = OperationResult.Ok();
         PreviewLayerDescription[] descriptions = Filter.PreviewLayerDescriptions;
         ProcessingBlock? inputBlock = VoxelDataLoader.ReadBlock(InputStorage, block, InputChannel, ProcessingProperties, new SubProgressMonitor(monitor, 1));
         if (inputBlock == null || monitor.IsCanceled) {
            return OperationResult.Canceled();
         }
         // The preview block is laid out from the input storage and holds one layer per preview
         // description.
         IntermediateBlock outputBlock = VoxelDataLoader.InitPreviewBlock(InputStorage, block, OutputChannel, descriptions.Length);
         long consumeMemory = ProcessingProperties.OverallVoxelSizeDuringProcessing * inputBlock.Volume;
         GC.Collect();
         GC.AddMemoryPressure(consumeMemory);
         try {
            result += Filter.RunPreview(inputBlock, outputBlock, new SubProgressMonitor(monitor, 8));
            if (!result.IsOk) {
               return result;
            }
            // Layers are written into the PreviewResult in the order of the descriptions fetched
            // above.
            ProcessingPreviewUtils.WriteIntoPreviewBlock(PreviewResult!, InputChannel, descriptions, outputBlock, new SubProgressMonitor(monitor));
         }
         finally {
            GC.KeepAlive(inputBlock); // ensure the buffer does not get collected before
            GC.KeepAlive(outputBlock); // ensure the buffer does not get collected before
            GC.RemoveMemoryPressure(consumeMemory);
         }
         return result + monitor.Result();
      }

      protected void WriteBlock(VoxelStorage inputStorage, VoxelStorage outputStorage, ProcessingBlock block, IProgressMonitor monitor) {
         monitor.BeginTask("Writing planes", block.Bounds.SizeZ);
         // These offsets move input coordinates into output coordinates; with input X1 10 and
         // output X1 0, xOut is -10, so a block at X1 25 is written at 15.
         int xOut = outputStorage.Extent.CroppedBounds.X1 - inputStorage.Extent.CroppedBounds.X1;
         int yOut = outputStorage.Extent.CroppedBounds.Y1 - inputStorage.Extent.CroppedBounds.Y1;
         int zOut = outputStorage.Extent.CroppedBounds.Z1 - inputStorage.Extent.CroppedBounds.Z1;
         int tOut = outputStorage.Extent.CroppedBounds.T1 - inputStorage.Extent.CroppedBounds.T1;
         Rectangle rc = new Rectangle(block.Bounds.X1 + xOut, block.Bounds.Y1 + yOut, block.Bounds.SizeX, block.Bounds.SizeY);
         // The buffer holds planes back to back, so each z step moves the pointer by one plane,
         // for example 4096 for a 64 by 64 block.
         int planeForwardPtr = block.Bounds.SizeX * block.Bounds.SizeY;
         Bounds4D limits = OutputStorage.GetUsableDataBoundsForChannel(OutputChannel);
         int t = block.Bounds.T + tOut;
         int ptr = 0;
         for (int zRel = block.Bounds.Z1 + zOut; zRel <= block.Bounds.Z2 + zOut; zRel++) {
            // Planes outside the channel's usable z range are skipped, but the pointer still
            // advances so that later planes stay aligned.
            if (zRel >= limits.Z1 && zRel <= limits.Z2) {
               OutputStorage.WriteChannelData(block.Buffer, ptr, rc, t, zRel, OutputChannel, null);
            }
            ptr += planeForwardPtr;
            if (monitor.IsCanceled) {
               // Stops between planes when cancelled, so planes written earlier remain.
               return;
            }
            monitor.Worked();
         }
      }

      public override OperationResult FinishBlocks(Block[,,] blocks, bool cleanUpOnly, IProgressMonitor monitor) {
         // Release runs first, returning the thread limit before the budget is reset.
         Filter.Release();
         Filter.MaximumNumberOfThreads = -1;
         return monitor.Result();
      }

      public override OperationResult FinishFrame(Extent extent, int frame, bool cleanUpOnly, IProgressMonitor monitor) {
         // Forwards frame completion so that the filter can drop per-frame state.
         Filter.FinishFrame(InputChannel, frame);
         return monitor.Result();
      }

      public override OperationResult Finish(Extent extent, bool cleanUpOnly, IProgressMonitor monitor) {
         // Forwards channel completion; the preparation filter clears its evaluation buffer here.
         Filter.FinishChannel(InputChannel);
         return monitor.Result();
      }
   }

}
