/*
 * Runs a registered image-to-label processor on one block of voxel data per call. Labels are
 * written either straight into the request's label buffer or, for previews, into an intermediate
 * block from which one buffer row is copied into the labels. The constructor looks up the
 * processor descriptor once. Initialize then reserves threads and, unless a subclass asks for
 * block-wise initialization, creates one shared processor from the current settings. With
 * block-wise initialization, Run creates, uses and finishes a processor per block. Release
 * finishes the shared processor and returns the thread reservation.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace calnera.analysis.segmentation.labelers
{
  /// <summary>
  /// Base class encapsulating the implementation for a labeler working on metric blob finder settings in specific processing files
  /// </summary>
  public abstract class IntensityBasedLabeler : Labeler
  {
    /// <summary>
    /// Descriptor of the processor named by the filter id; it creates processor instances,
    /// determines properties and hands out thread limits.
    /// </summary>
    protected ProcessingObjectDescriptor m_processorHandler;
    /// <summary>
    /// Shared processor created in Initialize; it stays null before Initialize and when block-wise
    /// initialization is used, and with a null processor Label and Preview report zero labels.
    /// </summary>
    protected ImageToLabelFilter? m_processor;

    /// <summary>
    /// Default flag if processing can be performed on voxel data.
    /// </summary>
    public virtual bool CanPerformIn3D { get { return true; } }

    /// <summary>
    /// Subclasses return true when the processor must be built per block; its settings then come
    /// from GetBlockProcessingSettings.
    /// </summary>
    protected virtual bool RequiresBlockWiseInitialization
    {
      get { return false; }
    }

    /// <summary>
    /// Provides an overview of layers that can be filled by <see cref="M:calnera.processing.ImageToLabelFilter.ProcessBlock(calnera.processing.data.ProcessingBlock,calnera.processing.data.LabelProcessingBlock,System.Int64@,calnera.ImageAbstraction.IProgressMonitor)" />
    /// </summary>
    public override PreviewLayerDescription[] PreviewLayerDescriptions
    {
      get
      {
        return m_processorHandler.IntermediateLayers.ToAnalysisDescriptions();
      }
    }

    protected override ProcessingProperties ProcessingPropertiesCore(PixelSize pixelSize, PixelType pixelType)
    {
      var properties = m_processorHandler.DetermineProperties(GetProcessingSettings(pixelSize, pixelType), pixelSize,
                                                              pixelType.Info().ComponentType);
      // A labeler that cannot work in 3D turns off 3D support even when the processor offers it.
      properties.Supports3D &= CanPerformIn3D;
      return properties;
    }

    /// <summary>
    /// Holds the reservation made in Initialize so Release can give it back.
    /// </summary>
    protected ThreadLimit m_processorThreadLimit = ThreadLimit.None;

    protected IntensityBasedLabeler(string filterId)
    {
      // Construction fails with an exception when no processor is registered under the id.
      m_processorHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(filterId) ??
                                throw new Exception("Necessary processor could not be loaded");
    }

    protected virtual IProcessingSettings GetProcessingSettings(PixelSize pixelSize, PixelType pixelType)
    {
      // Returns the labeler's own settings object, not a copy.
      return m_settings;
    }

    protected virtual IProcessingSettings GetBlockProcessingSettings(ProcessingBlock block)
    {
      // Pixel size and type are taken from the block itself rather than from the storage.
      return GetProcessingSettings(block.Bounds.PixelSize(), block.Type);
    }

    public override void Initialize(PixelSize pixelSize, PixelType pixelType)
    {
      base.Initialize(pixelSize, pixelType);

      //Start by setting number of threads
      m_processorThreadLimit = m_processorHandler.LimitNumberOfThreads(GetAvailableNumberOfThreads());

      // The shared processor is built only when one processor serves all blocks.
      if (!RequiresBlockWiseInitialization)
      {
        m_processor = m_processorHandler.CreateInstance(GetProcessingSettings(pixelSize, pixelType)) as ImageToLabelFilter
                                          ?? throw new Exception("Necessary processor could not be loaded");
        m_processor.Initialize(pixelSize, pixelType);
      }
    }

    protected virtual ImageToLabelFilter BlockWiseInitialization(ProcessingBlock block)
    {
      var processor = m_processorHandler.CreateInstance(GetBlockProcessingSettings(block)) as ImageToLabelFilter
                                         ?? throw new Exception("Necessary processor could not be loaded");
      processor.Initialize(block.Bounds.PixelSize(), block.Type);
      return processor;
    }

    public override OperationResult Run(LabelerRequest request, IProgressMonitor monitor)
    {
      // A missing or closed storage is rejected before any progress is reported.
      if (request.InputVoxelStorage == null || request.InputVoxelStorage.IsClosed)
      {
        return OperationResult.Error("Missing voxel storage");
      }

      monitor.BeginTask(1);

      ProcessingProperties processingProperties = ProcessingProperties(request.InputVoxelStorage.Extent.PixelSize,
                                                                       request.InputVoxelStorage.Extent.PixelType);

      // Only the first requested channel is processed; an empty channel list throws here, outside
      // the try block, so it is not logged as a labeler failure.
      ChannelIdentifierWithComponent channel = request.Channels.First();

      try
      {
        // Reading the block uses a quarter of the progress budget.
        ProcessingBlock inputBlock = VoxelDataLoader.ReadBlock(request.InputVoxelStorage, request.Block, channel, processingProperties,
                                                      new SubProgressMonitor(monitor, 0.25));

        if (monitor.IsCanceled)
        {
          return OperationResult.Canceled();
        }

        ImageToLabelFilter processor = m_processor;
        // Block-wise mode replaces the shared processor with one built for this block's pixel size
        // and type.
        if (RequiresBlockWiseInitialization)
        {
          processor = BlockWiseInitialization(inputBlock);
        }
        int labelCount = 0;
        // The intermediate-step path is taken only when a preview is both calculated and stored;
        // otherwise labels are produced directly.
        if (request.CalculatePreview && request.StorePreviewVoxelData)
        {
          PreviewLayerDescription[] layers = PreviewLayerDescriptions;

          // Labels are read from buffer row layers.Length - 1, e.g. with three preview layers from
          // row 2.
          int labelLayerIndex = layers.Length;
          long labelerCount = request.Block.Volume;

          var intermediateBlock = VoxelDataLoader.InitPreviewBlock(request.InputVoxelStorage, request.Block, channel.Channel, labelLayerIndex);

          Preview(processor, inputBlock, intermediateBlock, out labelCount, new SubProgressMonitor(monitor, 0.75));

          ProcessingPreviewUtils.WriteIntoPreviewBlock(request.PreviewResult, channel.Channel, layers, intermediateBlock,
                                                       new SubProgressMonitor(monitor, 1));

          //write resulting data into memory on voxel level
          for (int i = 0; i < labelerCount; ++i)
          {
            // Each label value is converted to uint while copying into the request's label array.
            request.Labels[i] = (uint)intermediateBlock.Buffers[labelLayerIndex - 1, i];
          }

          //Throw away buffers
          intermediateBlock.Buffers = null;

        }
        else
        {
          // The output block wraps request.Labels itself, so the processor writes labels in place;
          // the reference is dropped afterwards.
          var outputBlock = new LabelProcessingBlock()
          {
            Bounds = request.Block.Region.GetBounds(request.Block.Frame, channel.Channel, request.InputVoxelStorage.Extent),
            Buffer = request.Labels
          };
          Label(processor, inputBlock, outputBlock, out labelCount, new SubProgressMonitor(monitor, 0.75));
          outputBlock.Buffer = null;
        }

        // A processor built for one block is finished right after it has been used.
        if (RequiresBlockWiseInitialization)
        {
          BlockWiseRelease(processor);
        }
        inputBlock.Buffer = null;
        // Checked after cleanup, so buffers are released even when the run was canceled.
        if (monitor.IsCanceled)
        {
          return OperationResult.Canceled();
        }
        // The label count is published only for runs that were not canceled.
        request.LabelCount = labelCount;
      }
      catch (Exception ex)
      {
        // Any failure while reading or processing is logged and turned into an error result
        // instead of being thrown.
        AnalysisCore.LoggerFactory.CreateLogger(GetType()).LogError(AnalysisEventIds.Segmentations_IntensityBasedLabelerFailed, ex, "IntensityBasedLabeler failed.");
        return OperationResult.Error("Unexpected error", ex);
      }
      monitor.Done();
      return OperationResult.Ok();
    }

    protected virtual void Label(ImageToLabelFilter processor, ProcessingBlock inputBlock,
                                 LabelProcessingBlock outputBlock, out int labelCount, IProgressMonitor monitor)
    {
      // A missing processor yields an empty result rather than an exception.
      if (processor == null)
      {
        labelCount = 0;
        return;
      }

      //run filter
      processor.ProcessBlock(inputBlock, outputBlock, out long processorLabelCount, monitor);

      //output label count
      labelCount = (int)processorLabelCount;
    }

    protected virtual void Preview(ImageToLabelFilter processor, ProcessingBlock inputBlock,
                                   IntermediateBlock outputBlock, out int labelCount, IProgressMonitor monitor)
    {
      // Same guard as Label, for the path that also fills intermediate preview layers.
      if (processor == null)
      {
        labelCount = 0;
        return;
      }

      //run filter
      processor.ProcessBlockWithIntermediateSteps(inputBlock, outputBlock, out var processorLabelCount,
                                                        monitor);

      //output label count
      labelCount = (int)processorLabelCount;
    }

    private void BlockWiseRelease(ImageToLabelFilter processor)
    {
      // Called only for processors created per block; the shared one is finished in Release.
      processor?.Finish();
    }

    public override void Release()
    {
      base.Release();

      // Finishing and nulling the shared processor means Initialize must run again before the next
      // Run.
      if (m_processor != null)
      {
        m_processor.Finish();
        m_processor = null;
      }

      // The thread reservation is returned and reset to none, so releasing again only hands back
      // ThreadLimit.None.
      m_processorHandler.ReleaseNumberOfThreadsLimit(m_processorThreadLimit);
      m_processorThreadLimit = ThreadLimit.None;
    }
  }
}
