/*
 * Forms the base for filters that wrap a registry processor taking two input blocks and writing
 * one output block. A subclass passes its filter id to the constructor, which resolves the
 * descriptor, and then assigns m_settings. Initialize takes a thread limit and, unless
 * RequiresBlockWiseInitialization is set, creates one shared processor from GetProcessingSettings.
 * Run and RunPreview then process each block either with that shared processor or with a processor
 * built for the block from GetBlockProcessingSettings and finished right after. Release finishes
 * the shared processor and returns the thread limit, and the prepare and finish hooks do nothing
 * by default.
 */
namespace calnera.analysis.binaryImageToImage.filters
{
    using calnera.analysis.core;
    using calnera.analysis.imageProcessing.utils;
    using calnera.ImageAbstraction;
    using calnera.processing;
    using calnera.processing.data;
    using calnera.processing.execution;
    using calnera.processing.settings;
    using analysis.imageProcessing.filters;
    using analysis.preview;

    public abstract class BinaryImageToImageFilter : ImageFilter
    {
        /// <summary>
        /// Never null after construction, because the constructor throws when the id is not
        /// registered.
        /// </summary>
        protected ProcessingObjectDescriptor m_processorHandler;
        /// <summary>
        /// Assigned by subclass constructors after the base constructor has run. The base reads it
        /// only through GetProcessingSettings.
        /// </summary>
        protected IProcessingSettings m_settings;
        /// <summary>
        /// Set only by Initialize when processing is not block-wise. In block-wise mode it stays
        /// null and each block gets its own processor.
        /// </summary>
        protected calnera.processing.BinaryImageToImageFilter m_processor;
        /// <summary>
        /// Taken in Initialize and returned in Release. It is ThreadLimit.None when no limit is
        /// held.
        /// </summary>
        protected ThreadLimit m_processorThreadLimit = ThreadLimit.None;

        public abstract bool NeedsSecondInput { get; }

        protected BinaryImageToImageFilter(string filterId)
        {
            this.m_processorHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(filterId);
            if (this.m_processorHandler == null)
            {
                throw new System.Exception("Necessary processor could not be loaded");
            }
        }

        public virtual bool CanPerformIn3D => true;
        /// <summary>
        /// By default, the preview layers are the processor's intermediate layers converted to
        /// analysis descriptions.
        /// </summary>
        public override PreviewLayerDescription[] PreviewLayerDescriptions => ProcessingPreviewUtils.ToAnalysisDescriptions(this.m_processorHandler.IntermediateLayers);

        protected override calnera.processing.execution.ProcessingProperties ProcessingPropertiesCore(ImageAbstraction.PixelSize pixelSize,
            ImageAbstraction.PixelType pixelType)
        {

            // Properties are determined from the first settings entry only, even when a subclass
            // returns several entries. GetProcessingSettings is evaluated with the subclass state
            // at the time of the call.
            var processingProperties = this.m_processorHandler.DetermineProperties(this.GetProcessingSettings(pixelSize, pixelType)[0], pixelSize, pixelType);
            var newProcessingProps = processingProperties;
            newProcessingProps.Supports3D &= CanPerformIn3D;
            return processingProperties;
        }

        public virtual OperationResult Configure(Extent extent, bool runsIn3D) => OperationResult.Ok();

        /// <summary>
        /// Both prepare hooks only mark the monitor done, so progress completes for filters that
        /// need no preparation.
        /// </summary>
        public virtual OperationResult PrepareChannel(VoxelStorage storage,
            Extent extent,
            ChannelIdentifier channel1,
            ChannelIdentifier channel2,
            analysis.imageProcessing.processing.ProcessingFlags processingFlags,
            IProgressMonitor monitor)
        {
            monitor.Done();
            return OperationResult.Ok();
        }

        public virtual OperationResult PrepareFrame(VoxelStorage storage,
            Extent extent,
            ChannelIdentifier channel1,
            ChannelIdentifier channel2,
            int frame,
            analysis.imageProcessing.processing.ProcessingFlags processingFlags,
            IProgressMonitor monitor)
        {
            monitor.Done();
            return OperationResult.Ok();
        }

        /// <summary>
        /// Subclasses return true to have a separate processor created and finished for every
        /// block.
        /// </summary>
        protected virtual bool RequiresBlockWiseInitialization => false;

        protected virtual IProcessingSettings[] GetProcessingSettings(ImageAbstraction.PixelSize pixelSize, ImageAbstraction.PixelType pixelType)
        {
            return new IProcessingSettings[] { this.m_settings };
        }

        /// <summary>
        /// The default ignores block2 and takes the pixel size and type from block1's bounds.
        /// </summary>
        protected virtual IProcessingSettings[] GetBlockProcessingSettings(ProcessingBlock block1, ProcessingBlock block2)
        {
            return this.GetProcessingSettings(block1.Bounds.PixelSize(), block1.Type);
        }

        public virtual void Initialize(ImageAbstraction.PixelSize pixelSize, ImageAbstraction.PixelType pixelType)
        {
            // The thread limit is taken in both modes, so Release has to be called in both.
            this.m_processorThreadLimit = this.m_processorHandler.LimitNumberOfThreads(GetAvailableNumberOfThreads());
            if (!RequiresBlockWiseInitialization)
            {
                // CreateInstance receives the whole settings array. A result of another type
                // throws.
                this.m_processor = this.m_processorHandler.CreateInstance(this.GetProcessingSettings(pixelSize, pixelType))
                                                                 as calnera.processing.BinaryImageToImageFilter;
                if (this.m_processor == null) { throw new System.Exception("Necessary processor could not be loaded"); }
                this.m_processor.Initialize(
                    pixelSize,
                    pixelType
                );
            }
        }

        /// <summary>
        /// Creates, type-checks and initializes a processor sized to block1. The caller owns it and
        /// passes it to BlockWiseRelease after use.
        /// </summary>
        protected calnera.processing.BinaryImageToImageFilter BlockWiseInitialization(ProcessingBlock block1, ProcessingBlock block2)
        {
            var processor = this.m_processorHandler.CreateInstance(this.GetBlockProcessingSettings(block1, block2))
                                                   as calnera.processing.BinaryImageToImageFilter;
            if (processor == null) { throw new System.Exception("Necessary processor could not be loaded"); }
            processor.Initialize(
                  block1.Bounds.PixelSize(),
                  block1.Type
            );
            return processor;
        }

        public virtual OperationResult Run(ProcessingBlock inputBlock1,
                          ProcessingBlock inputBlock2,
                          ProcessingBlock outputBlock,
                          IProgressMonitor monitor)
        {
            var processor = this.m_processor;
            if (RequiresBlockWiseInitialization)
            {
                processor = BlockWiseInitialization(inputBlock1, inputBlock2);
            }
            processor.ProcessBlock(inputBlock1, inputBlock2, outputBlock, monitor);
            // The monitor is marked done before the per-block processor is finished, and
            // cancellation is reported only after that cleanup. A cancelled block therefore still
            // releases its processor.
            monitor.Done();
            if (RequiresBlockWiseInitialization)
            {
                BlockWiseRelease(processor);
            }
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            return OperationResult.Ok();
        }

        public virtual OperationResult RunPreview(ProcessingBlock inputBlock1,
                          ProcessingBlock inputBlock2,
                          IntermediateBlock outputBlock,
                          IProgressMonitor monitor)
        {
            // Works like Run, but fills an IntermediateBlock with the processor's intermediate
            // layers for previews.
            var processor = this.m_processor;
            if (RequiresBlockWiseInitialization)
            {
                processor = BlockWiseInitialization(inputBlock1, inputBlock2);
            }
            processor.ProcessBlockWithIntermediateSteps(inputBlock1, inputBlock2, outputBlock, monitor);
            monitor.Done();
            if (RequiresBlockWiseInitialization)
            {
                BlockWiseRelease(processor);
            }
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            return OperationResult.Ok();
        }

        protected void BlockWiseRelease(calnera.processing.BinaryImageToImageFilter processor)
        {
            if (processor != null)
            {
                processor.Finish();
            }
        }

        public virtual void Release()
        {
            // Nulling the field makes a second Release skip Finish. The thread limit is reset to
            // None after it is returned.
            if (this.m_processor != null)
            {
                this.m_processor.Finish();
                this.m_processor = null;
            }

            this.m_processorHandler.ReleaseNumberOfThreadsLimit(this.m_processorThreadLimit);
            this.m_processorThreadLimit = ThreadLimit.None;
        }

        /// <summary>
        /// No-op completion hooks that subclasses may override per frame or per channel.
        /// </summary>
        public virtual void FinishFrame(ChannelIdentifier channel1, ChannelIdentifier channel2, int frame)
        {
        }

        public virtual void FinishChannel(ChannelIdentifier channel1, ChannelIdentifier channel2)
        {
        }
    }
}
