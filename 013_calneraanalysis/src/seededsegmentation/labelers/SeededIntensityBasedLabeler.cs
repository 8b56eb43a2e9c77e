using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.analysis.regiongrowing;
using calnera.analysis.segmentation.labelers;
using calnera.ImageAbstraction;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;

using calnera.analysis.imageProcessing.processing;

namespace calnera.analysis.seededsegmentation.labelers
{
    /// <summary>
    /// This class can be used to initialize and run an intensity based labeler. Specialized labelers
    /// can derive from this class.
    /// </summary>
    public abstract class SeededIntensityBasedLabeler : Labeler
    {
        /// <summary>
        /// Processor settings retrieved by prior processor description.
        /// </summary>
        protected ProcessingObjectDescriptor m_processorHandler;
        
        /// <summary>
        /// Currently loaded and initialized processor. Null before initialization was called.
        /// </summary>
        protected SeededImageToLabelFilter m_processor = null;
        
        /// <summary>
        /// Coordinates of seeds for this labelers. Seed information is usually only forwarded
        /// from a previous region growing operation.
        /// </summary>
        public IEnumerable<RegionMask3D> Seeds { get; set; }

        /// <summary>
        /// A value indicating whether the selected intensity based processor can process data in 3D.
        /// </summary>
        public virtual bool CanPerformIn3D => true;

        ///<inheritdoc/>
        public override PreviewLayerDescription[] PreviewLayerDescriptions => m_processorHandler.IntermediateLayers.ToAnalysisDescriptions();

        /// <inheritdoc/>
        protected override ProcessingProperties ProcessingPropertiesCore(PixelSize pixelSize, PixelType pixelType)
        {
            // 3D is reported only when both the processor and this labeler support it.
            ProcessingProperties properties = m_processorHandler.DetermineProperties(m_settings, pixelSize, pixelType);
            properties.Supports3D = properties.Supports3D && CanPerformIn3D;
            return properties;          
        }

        protected ThreadLimit m_processorThreadLimit = ThreadLimit.None;

        /// <summary>
        /// Create an <see cref="SeededIntensityBasedLabeler"/> instance
        /// based on the supplied id.
        /// </summary>
        /// <param name="filterId">Identifier of the underlying filter.</param>
        protected SeededIntensityBasedLabeler(string filterId)
        {
            // Fails when the labeler is built if no processor is registered under this id, rather
            // than later during a run.
            m_processorHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(filterId);
            if (m_processorHandler == null) throw new Exception("Necessary processor could not be loaded");
        }

        ///<inheritdoc/>
        public override void Initialize(PixelSize pixelSize, PixelType pixelType)
        {
            base.Initialize(pixelSize, pixelType);

            // The thread limit set here is returned in Release, so Initialize and Release must be
            // called in pairs.
            m_processorThreadLimit = m_processorHandler.LimitNumberOfThreads(GetAvailableNumberOfThreads());
            m_processor = m_processorHandler.CreateInstance([ m_settings ]) as SeededImageToLabelFilter;
            if (m_processor == null) throw new Exception("Necessary processor could not be loaded");

            m_processor.Initialize(pixelSize, pixelType);
        }

        /// <inheritdoc/>
        public override OperationResult Run(LabelerRequest request, IProgressMonitor monitor)
        {
            if (request.InputVoxelStorage == null || request.InputVoxelStorage.IsClosed)
                return OperationResult.Error("Missing voxel storage");

            monitor.BeginTask(1.0);

            ProcessingProperties props = ProcessingProperties(request.InputVoxelStorage.Extent.PixelSize, request.InputVoxelStorage.Extent.PixelType);
            ChannelIdentifierWithComponent ch = request.Channels.First();
            
            try
            {
                // restrict reading to the area that usable data is set to minimize fetching a lot of empty data 
                Bounds4D? restrictedDataBounds = VoxelStorageUtil.GetUsableDataBoundsForChannel(request.InputVoxelStorage, ch.Channel);

                ProcessingBlock block = VoxelDataLoader.InitInputBlock(request.InputVoxelStorage, restrictedDataBounds, request.Block, ch.Channel, ch.Channel.PixelType.Info().ComponentType, props);
                
                // Seeds are loaded before any image data, so blocks without seeds skip the costly
                // read.
                LabelProcessingBlock seedsBlock = LoadSeeds(block, monitor.Token);
                // A null result also covers a cancel while the seeds were being loaded.
                if (seedsBlock == null) // in this case we can stop, we will have a label count of 0
                {
                    request.LabelCount =0;
                    monitor.Done();
                    return OperationResult.Ok();
                }

                // Compound pixel types need the component to be named when the data is read.
                if (request.InputVoxelStorage.GetPixelType().Info().IsCompound)
                    VoxelDataLoader.ReadBlock(request.InputVoxelStorage, restrictedDataBounds, block, ch.Channel, ch.Component, new SubProgressMonitor(monitor, 0.25));
                else
                    VoxelDataLoader.ReadBlock(request.InputVoxelStorage, restrictedDataBounds, block, ch.Channel, new SubProgressMonitor(monitor, 0.25));

                if (monitor.IsCanceled) return OperationResult.Canceled();

                int labelCount = 0;
                // The preview path is only used when voxel preview data is also stored; otherwise
                // the plain labeling below runs.
                if (request.CalculatePreview && request.StorePreviewVoxelData)
                {
                    PreviewLayerDescription[] previewLayers = PreviewLayerDescriptions;
                    int layerCount = previewLayers.Length;
                    
                    long volume = request.Block.Volume;
                    IntermediateBlock previewBlock = VoxelDataLoader.InitPreviewBlock(request.InputVoxelStorage, request.Block, ch.Channel, layerCount);
                    Preview(m_processor, block, seedsBlock, previewBlock, out labelCount, new SubProgressMonitor(monitor, 0.75));
                    ProcessingPreviewUtils.WriteIntoPreviewBlock(request.PreviewResult, ch.Channel, previewLayers, previewBlock, new SubProgressMonitor(monitor, 1.0));
 
                    // The last preview layer holds the final labels and is copied into the label
                    // buffer.
                    for (long idx = 0; idx < volume; ++idx)
                        request.Labels[idx] = (uint)previewBlock.Buffers[layerCount - 1, idx];

                    previewBlock.Buffers = null;
                }
                else
                {
                    // The label block writes directly into the request's label buffer.
                    LabelProcessingBlock labelBlock = new LabelProcessingBlock
                    {
                        Bounds = request.Block.Region.GetBounds(request.Block.Frame, ch.Channel, request.InputVoxelStorage.Extent),
                        Buffer = request.Labels
                    };
                    Label(m_processor, block, seedsBlock, labelBlock, out labelCount, new SubProgressMonitor(monitor, 0.75));
                    // Only the references are dropped here; the request keeps the label buffer.
                    labelBlock.Buffer = null;
                }

                block.Buffer = null;
                
                if (monitor.IsCanceled) return OperationResult.Canceled();

                request.LabelCount = labelCount;
            }
            catch (Exception e)
            {
                AnalysisCore.LoggerFactory.CreateLogger(GetType()).LogError(AnalysisEventIds.OperationsRegionGrowing_SeededIntensityBasedLabelerFailed, e, "SeededIntensityBasedLabeler failed.");
                return OperationResult.Error("Unexpected error", e);
            }

            monitor.Done();

            return OperationResult.Ok();
        }

        private LabelProcessingBlock LoadSeeds(ProcessingBlock block, CancellationToken token)
        {
            // we need to stop and check if we got a seeds block or a canceled operation - seeds are used in any case
            LabelProcessingBlock seedsBlock = new LabelProcessingBlock { Bounds = block.Bounds, Buffer = new uint[block.Bounds.Volume] };

            if (Seeds != null)
            {
                // Uses the same XYZ area as the input block, so seed coordinates match the buffer.
                GeometryBounds shiftedBounds = new GeometryBounds
                {
                    X1 = block.Bounds.X1, X2 = block.Bounds.X2, Y1 = block.Bounds.Y1, Y2 = block.Bounds.Y2, Z1 = block.Bounds.Z1, Z2 = block.Bounds.Z2
                };
                       
                // mark all seeds that are within the bounds
                bool foundSeedInBounds = false;
                uint tag = 1; // in sequence starting at 1
                foreach (RegionMask3D seed in Seeds)
                {
                    // The tag only goes up for seeds that touch the block, so labels stay in
                    // sequence without gaps. Example: with three seeds where only the first and
                    // third touch the block, they get tags 1 and 2.
                    bool intersects = RegionMaskOperations3D.FillInBuffer(seed, shiftedBounds, seedsBlock.Buffer, 0, tag, token);
                    if (token.IsCancellationRequested)
                        return null;
                    
                    if (intersects)
                    {
                        foundSeedInBounds = true;
                        tag++;
                    }
                }
                    
                // if we have seeds, but none of them is in the current block, we can stop - otherwise seeding and thus segmentation fails
                if (!foundSeedInBounds)
                    return null;
            }

            return seedsBlock;
        }

        /// <summary>
        /// Perform the actual labeling step.
        /// </summary>
        /// <param name="processor">Processor in use</param>
        /// <param name="inputBlock">Input data bounds.</param>
        /// <param name="seedsBlock">Labels pre-assigned to seeds (optional).</param>
        /// <param name="outputBlock">Output data bounds.</param>
        /// <param name="labelCount">Out param containing the number of labels found by the processor.</param>
        /// <param name="monitor">Monitor for status.</param>
        protected virtual void Label(SeededImageToLabelFilter processor, ProcessingBlock inputBlock, LabelProcessingBlock seedsBlock, LabelProcessingBlock outputBlock, out int labelCount, IProgressMonitor monitor)
        {
            if (processor == null)
            {
                labelCount = 0;
                return;
            }

            processor.ProcessBlock(inputBlock, seedsBlock, outputBlock, out long labels, monitor);
            // The label count is cut down from long to int.
            labelCount = (int)labels;
        }

        /// <summary>
        /// Same as <see cref="Label"/>, but this version will record and keep intermediate results (depending on the used processor),
        /// e.g. convolution or thresholded output as defined in the processor. 
        /// </summary>
        protected virtual void Preview(SeededImageToLabelFilter processor, ProcessingBlock inputBlock, LabelProcessingBlock seedsBlock, IntermediateBlock outputBlock, out int labelCount, IProgressMonitor monitor)
        {
            if (processor == null)
            {
                labelCount = 0;
                return;
            }

            processor.ProcessBlockWithIntermediateSteps(inputBlock, seedsBlock, outputBlock, out long labels, monitor);
            labelCount = (int)labels;
        }

        private void BlockWiseRelease(SeededImageToLabelFilter processor)
        {
            if (processor != null) processor.Finish();
        }

        ///<inheritdoc/>
        public override void Release()
        {
            base.Release();

            // Release can be called again safely, because the processor is set to null after
            // Finish.
            if (m_processor != null)
            {
                m_processor.Finish();
                m_processor = null;
            }
            
            m_processorHandler.ReleaseNumberOfThreadsLimit(m_processorThreadLimit);
            m_processorThreadLimit = ThreadLimit.None;
        }
    }

}
