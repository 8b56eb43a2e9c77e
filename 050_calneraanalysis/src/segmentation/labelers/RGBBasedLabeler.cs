/*
 * Labels color images by reading the input planes as packed BGRA uint values and passing them to
 * an RGBImageToLabelFilter created from the registry descriptor for the filter id. The constructor
 * only resolves the descriptor. Initialize reserves a thread limit and creates and initializes the
 * processor, and must run before Run; Release finishes the processor and returns the thread limit.
 * Run writes labels straight into the request's Labels buffer and the count into LabelCount.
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
using System.Drawing;
using System.Linq;
using static calnera.analysis.AnalysisEventIds;

namespace calnera.analysis.segmentation.labelers
{
    public abstract class RGBBasedLabeler : Labeler
    {
        protected ProcessingObjectDescriptor m_processorHandler;
        protected RGBImageToLabelFilter m_processor;
        protected ThreadLimit m_processorThreadLimit = ThreadLimit.None;

        /// <summary>
        /// Preview layers come from the descriptor's intermediate layers instead of the single
        /// default result layer.
        /// </summary>
        public override PreviewLayerDescription[] PreviewLayerDescriptions =>
            m_processorHandler.IntermediateLayers.ToAnalysisDescriptions();

        /// <summary>
        /// The descriptor derives the properties from the current settings, and the base class
        /// caches them.
        /// </summary>
        protected override ProcessingProperties ProcessingPropertiesCore(PixelSize pixelSize, PixelType pixelType)
        {
            return m_processorHandler.DetermineProperties(m_settings, pixelSize, pixelType);
        }

        protected RGBBasedLabeler(string filterId) : base()
        {
            m_processorHandler = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(filterId);
            // A missing descriptor fails construction rather than the first run.
            if (m_processorHandler == null)
                throw (new Exception("Necessary processor could not be loaded"));
        }

        public override void Initialize(PixelSize pixelSize, PixelType pixelType)
        {
            base.Initialize(pixelSize, pixelType);

            // The thread limit taken here is handed back in Release.
            m_processorThreadLimit = m_processorHandler.LimitNumberOfThreads(GetAvailableNumberOfThreads());
            m_processor = m_processorHandler.CreateInstance(m_settings) as RGBImageToLabelFilter;

            // The created instance must be an RGBImageToLabelFilter, otherwise Initialize throws.
            if (m_processor == null)
                throw (new Exception("Necessary processor could not be loaded"));

            m_processor.Initialize(pixelSize, pixelType);
        }

        #region impl Labeler

        public override OperationResult Run(LabelerRequest request, IProgressMonitor monitor)
        {
            // A missing or closed storage is reported as an error before any progress starts.
            if (request.InputVoxelStorage == null || request.InputVoxelStorage.IsClosed)
            {
                return OperationResult.Error("Missing voxel storage");
            }

            monitor.BeginTask(1);

            var pp = this.ProcessingProperties(request.InputVoxelStorage.Extent.PixelSize, request.InputVoxelStorage.Extent.PixelType);

            var region = request.Block.Region;

            // The region grows by the kernel radius so the filter sees the neighbourhood; for
            // plane-wise blocks the z radius is not applied, so only x and y grow.
            region = ImageRegion.Expand(region, pp.Kernel.RadiusX, pp.Kernel.RadiusY, request.Block.PerformPlaneWise ? 0 : pp.Kernel.RadiusZ);

            // The expanded region is clipped to the data bounds of the requested channels; no
            // overlap yields an error.
            if (!request.InputVoxelStorage.GetUsableDataBoundsForChannels(request.Channels).ToImageRegion().Intersects(region, out region))
                return OperationResult.Error("Invalid image region");

            region = region.MaintainMinimumDimensionSize(pp.MinimumResolutionForDimension);

            try
            {
                // Reading takes a quarter of the progress and labeling the rest. A canceled read
                // returns null, which the cancellation check right after catches.
                var inputBlock = new RGBProcessingBlock
                {
                    Bounds = region.GetBounds(request.Block.Frame, null, request.InputVoxelStorage.Extent),
                    Buffer = ReadBuffer(request.InputVoxelStorage, region, request.Block.Frame, request.Channels, new SubProgressMonitor(monitor, 0.25))
                };

                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                // Output bounds use the unexpanded block region, so labels cover just the block
                // while the input may be larger.
                var outputBlock = new LabelProcessingBlock
                {
                    Bounds = request.Block.Region.GetBounds(request.Block.Frame, null, request.InputVoxelStorage.Extent),
                    Buffer = request.Labels
                };

                Label(inputBlock, outputBlock, out int labelCount, new SubProgressMonitor(monitor, 0.75));

                inputBlock.Buffer = null;//release the input buffer as soon as possible
                outputBlock.Buffer = null;//release the output buffer as soon as possible

                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                // LabelCount is set only after a labeling run that was not canceled.
                request.LabelCount = labelCount;
            }
            catch (Exception ex)
            {
                // Exceptions inside this block are logged and returned as an error result rather
                // than rethrown.
                AnalysisCore.LoggerFactory.CreateLogger(GetType()).LogError(Segmentations_RgbBasedLabelerFailed, ex, "RGBBasedLabeler failed.");

                return OperationResult.Error("Unexpected error", ex);
            }

            monitor.Done();

            return OperationResult.Ok();
        }
        #endregion impl Labeler

        #region read from storage
        /// <summary>
        /// get data from the storage
        /// </summary>
        protected uint[] ReadBuffer(VoxelStorage storage, ImageRegion srcRegion, int frame, ChannelIdentifierWithComponent[] channels, IProgressMonitor monitor)
        {
            monitor.BeginTask("Read source image planes", srcRegion.Depth);

            // The element count is computed in long, so the product of width, height and depth is
            // not formed in int arithmetic.
            uint[] dst_buffer = new uint[((long)srcRegion.Width) * srcRegion.Height * srcRegion.Depth];

            Rectangle rect = new Rectangle(srcRegion.Left, srcRegion.Top, srcRegion.Width, srcRegion.Height);

            int planeSize = srcRegion.Width * srcRegion.Height;

            Bounds4D minExtent = storage.Extent.CroppedBounds;

            int read_offset = 0;
            for (int z = srcRegion.Front; z <= srcRegion.Back; z++)
            {
                // Planes outside the storage's cropped z range repeat the nearest edge plane. For
                // example, with storage planes 0 to 9, a region starting at -2 reads plane 0 for z
                // = -2, -1 and 0.
                int clampeddz = Math.Max(minExtent.Z1, Math.Min(minExtent.Z2, z));

                // Only distinct channel ids are passed, so several components of one channel read
                // that channel once.
                VoxelStorageReader.ReadBGRA(storage, rect, dst_buffer, read_offset, frame, clampeddz, channels.Select(ch => ch.Channel).Distinct().ToArray());

                read_offset += planeSize;

                if (monitor.IsCanceled)
                    return null;
            }

            return dst_buffer;
        }
        #endregion read from storage

        /// <summary>
        /// execute/progress the processor to label an input
        /// </summary>
        protected virtual void Label(RGBProcessingBlock inputBlock, LabelProcessingBlock outputBlock, out int labelCount, IProgressMonitor monitor)
        {
            m_processor.ProcessBlock(inputBlock, outputBlock, out long numLabels, monitor);

            labelCount = (int)numLabels;
        }

        public override void Release()
        {
            base.Release();

            if (m_processor != null)
            {
                m_processor.Finish();
                m_processor = null;
            }

            // The thread limit is handed back even when no processor was created, then reset to
            // None.
            m_processorHandler.ReleaseNumberOfThreadsLimit(m_processorThreadLimit);
            m_processorThreadLimit = ThreadLimit.None;
        }
    }
}
