/*
 * Wraps a processor taken from the processing registry as an analysis filter and fits its
 * lifecycle to the analysis pipeline. The constructor looks up a descriptor by id. Initialize
 * reserves a thread limit and, unless block-wise setup is requested, creates and initializes one
 * shared processor from the settings that GetProcessingSettings returns. Run and RunPreview pass
 * each block through that shared processor, or through a per-block instance that is created before
 * the call and finished after it. Release finishes the shared processor and returns the thread
 * limit, so Initialize must come before Run and Release after the last block.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.analysis.imageToImage {

   public abstract class ImageToImageFilter : ImageFilter {

      /// <summary>
      /// Resolved once in the constructor; it creates processor instances, reports properties and
      /// intermediate layers, and manages the thread limit.
      /// </summary>
      protected ProcessingObjectDescriptor m_processorHandler;
      /// <summary>
      /// Default settings handed to the processor; subclasses assign them, as the morphology filter
      /// does in its constructor.
      /// </summary>
      protected IProcessingSettings m_settings;
      protected calnera.processing.ImageToImageFilter m_processor;
      /// <summary>
      /// Holds the limit obtained in Initialize until Release hands it back and resets it to None.
      /// </summary>
      protected ThreadLimit m_processorThreadLimit = ThreadLimit.None;

      public virtual bool CanPerformIn3D => true;
      /// <summary>
      /// When true, Initialize creates no shared processor, and Run and RunPreview build one per
      /// block from GetBlockProcessingSettings.
      /// </summary>
      protected virtual bool RequiresBlockWiseInitialization => false;

      public override PreviewLayerDescription[] PreviewLayerDescriptions => m_processorHandler.IntermediateLayers.ToAnalysisDescriptions();

      protected ImageToImageFilter(string filterId) {
         m_processorHandler = ProcessingRegistry.Registry()
            .GetProcessingObjectDescriptor(filterId) ?? throw new Exception("Necessary processor could not be loaded");
      }

      protected override ProcessingProperties ProcessingPropertiesCore(PixelSize pixelSize, PixelType pixelType) {
         // Properties come from the first settings object only, even when several are returned, so
         // an empty array would throw here.
         var properties = m_processorHandler.DetermineProperties(GetProcessingSettings(pixelSize, pixelType)[0], pixelSize, pixelType);
         // The AND can only clear Supports3D, so a filter that cannot work in 3D turns it off even
         // when the processor allows it.
         properties.Supports3D &= CanPerformIn3D;
         return properties;
      }

      public virtual OperationResult Configure(Extent extent, bool runsIn3D) {
         return OperationResult.Ok();
      }

      public virtual OperationResult PrepareChannel(VoxelStorage storage, Extent extent, ChannelIdentifier channel, ProcessingFlags processingFlags, IProgressMonitor monitor) {
         monitor.Done();
         return OperationResult.Ok();
      }

      public virtual OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifier channel, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor) {
         monitor.Done();
         return OperationResult.Ok();
      }

      protected virtual IProcessingSettings[] GetProcessingSettings(PixelSize pixelSize, PixelType pixelType) {
         return new[] { m_settings };
      }

      protected virtual IProcessingSettings[] GetBlockProcessingSettings(ProcessingBlock block) {
         // Per-block settings use the block's own pixel size and type rather than the whole
         // image's.
         return GetProcessingSettings(block.Bounds.PixelSize(), block.Type);
      }

      public virtual void Initialize(PixelSize pixelSize, PixelType pixelType) {
         // The thread count is capped before any instance is created, and the returned limit is
         // kept so that Release can give it back.
         m_processorThreadLimit = m_processorHandler.LimitNumberOfThreads(GetAvailableNumberOfThreads());
         if (!RequiresBlockWiseInitialization) {
            // The created instance must be the processing-side ImageToImageFilter; any other type,
            // or null, throws.
            m_processor = m_processorHandler.CreateInstance(GetProcessingSettings(pixelSize, pixelType)) as calnera.processing.ImageToImageFilter ?? throw new Exception("Necessary processor could not be loaded");
            m_processor.Initialize(pixelSize, pixelType);
         }
      }

      calnera.processing.ImageToImageFilter? BlockWiseInitialization(ProcessingBlock block) {
         calnera.processing.ImageToImageFilter blockProcessor = m_processorHandler.CreateInstance(GetBlockProcessingSettings(block)) as calnera.processing.ImageToImageFilter ?? throw new Exception("Necessary processor could not be loaded");
         blockProcessor.Initialize(block.Bounds.PixelSize(), block.Type);
         return blockProcessor;
      }

      public virtual OperationResult Run(ProcessingBlock inputBlock, ProcessingBlock outputBlock, IProgressMonitor monitor) {
         // Without block-wise setup this reads the shared instance, so Initialize must have run
         // first.
         calnera.processing.ImageToImageFilter processor = m_processor ?? null!;
         if (RequiresBlockWiseInitialization) {
            processor = BlockWiseInitialization(inputBlock)!;
         }
         processor.ProcessBlock(inputBlock, outputBlock, monitor);
         // Done is reported before the per-block instance is finished, and cancellation is checked
         // only afterwards, so the instance is also finished on a cancelled run.
         monitor.Done();
         if (RequiresBlockWiseInitialization) {
            BlockWiseRelease(processor);
         }

         // A cancelled monitor yields Canceled instead of Ok.
         if (monitor.IsCanceled) {
            return OperationResult.Canceled();
         }
         return OperationResult.Ok();
      }

      public virtual OperationResult RunPreview(ProcessingBlock inputBlock, IntermediateBlock outputBlock, IProgressMonitor monitor) {
         calnera.processing.ImageToImageFilter processor = m_processor ?? null!;
         if (RequiresBlockWiseInitialization) {
            processor = BlockWiseInitialization(inputBlock)!;
         }
         // Same flow as Run, but the processor also fills the intermediate layers listed by
         // PreviewLayerDescriptions.
         processor.ProcessBlockWithIntermediateSteps(inputBlock, outputBlock, monitor);
         monitor.Done();
         if (RequiresBlockWiseInitialization) {
            BlockWiseRelease(processor);
         }

         if (monitor.IsCanceled) {
            return OperationResult.Canceled();
         }
         return OperationResult.Ok();
      }

      private void BlockWiseRelease(calnera.processing.ImageToImageFilter processor) {
         processor?.Finish();
      }


      public virtual void Release() {
         if (m_processor != null) {
            m_processor.Finish();
            // Cleared so that a repeated Release does not finish the same instance twice.
            m_processor = null!;
         }
         // Runs even when no shared instance exists, as in the block-wise case, so the limit from
         // Initialize is returned either way.
         m_processorHandler.ReleaseNumberOfThreadsLimit(m_processorThreadLimit);
         m_processorThreadLimit = ThreadLimit.None;
      }

      public virtual void FinishFrame(ChannelIdentifier channel, int frame) {
      }

      public virtual void FinishChannel(ChannelIdentifier channel) {
      }

   }

}
