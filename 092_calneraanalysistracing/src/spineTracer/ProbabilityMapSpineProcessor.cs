/*
 * Finds dendritic spines with a probability map, rather than raw intensity, driving spine
 * segmentation. PrepareFrame measures the probability map's minimum and maximum for the frame,
 * then lets the base class measure intensity extrema. ProcessBlock loads both images for a block
 * on the caller's thread, rescales the probability map with those extrema and queues the block.
 * The base class's background task later calls ProcessBlockCore, which paints trace labels and
 * runs the shared spine extraction, so PrepareFrame must run before any ProcessBlock of that
 * frame.
 */
using System.Collections.Concurrent;
// using AnalysisOperations.ClassifierCS; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.classifier;
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.preview;
using calnera.analysis.segmentation.utils;
using calnera.analysis.utils;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
// using CudaManagement; // a namespace this code base lacks; nothing of it is used

namespace calnera.analysis.tracing.spineTracer;

internal class ProbabilityMapSpineProcessor : SpineProcessorBase
{
    private PreviewLayerDescription[] m_previewLayers;
    private Extrema m_probabilityExtrema;

    public override ProcessingProperties ProcessingProperties { get; }

    public ProbabilityMapSpineProcessor(TraceEditSession session, SpineTracerInput input, BlockingCollection<ExtractedSpine> extractedSpines,
        PreviewLayerDescription[] previewLayers, SpineExtractionSettings settings)
        : base(session, input, extractedSpines, settings)
    {
        // The kernel radius comes from the maximum spine length, so each block is read with a
        // border wide enough for a spine that starts near its edge.
        ProcessingProperties = new ProcessingProperties
        {
            Kernel = KernelSize.FromRadius(session.PixelSize, m_settings.MaxSpineLength),
            MaximumVoxelSizeDuringProcessing = 4,
            OverallVoxelSizeDuringProcessing = 16
        };
        m_previewLayers = previewLayers;
    }

    public override OperationResult PrepareFrame(Extent extent, int frame, IProgressMonitor monitor)
    {
        EvaluationRequest request = new EvaluationRequest(m_input.ProbabilityMapVoxelStorage, m_input.ProbabilityMapChannel.Channel, frame, false)
        {
            EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
            Settings = [ProcessingSettings.Empty],
            Component = m_input.ProbabilityMapChannel.Component
        };
        // Frame-wide extrema of the probability channel; every block is rescaled with these same
        // values, so values stay comparable across blocks.
        m_probabilityExtrema = ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor)?.FirstOrDefault();

        return base.PrepareFrame(extent, frame, monitor);
    }

    public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor)
    {
        // Four units: 0.5 for each of the two image loads and 3 for the block's sub-monitor, which
        // the background task consumes.
        monitor.BeginTask(4);

        // overlap region by kernel more than maximum spine length is not of interest
        ImageRegion regionOverlap = ImageRegion.Expand(block.Region, ProcessingProperties.Kernel.RadiusX, ProcessingProperties.Kernel.RadiusY,
            ProcessingProperties.Kernel.RadiusZ);

        // make sure not to access data outside the valid region
        if (!regionOverlap.Intersects(VoxelStorageUtil.GetUsableDataBoundsForChannels(m_input.InputVoxelStorage, m_input.InputVoxelStorage.Extent.Channels).ToImageRegion(), out regionOverlap))
        {
            monitor.Done();
            return OperationResult.Ok();
        }

        GeometryBounds boundsWithBorder = regionOverlap.ToGeometryBounds();
        // Maps trace geometry into working-image coordinates with the input zoom and offset; here
        // it only tests whether any loaded trace touches the bordered bounds.
        TraceRegionMaskBuilder builder = new TraceRegionMaskBuilder(new[] { m_input.WorkingExtent.PixelSize.X, m_input.WorkingExtent.PixelSize.Y, m_input.WorkingExtent.PixelSize.Z },
            m_inputOffsetX, m_inputOffsetY, m_inputOffsetZ,
            m_inputZoomX, m_inputZoomY, m_inputZoomZ);

        // skip empty regions
        if (!m_session.GetLoadedTraceEditSupports().Any(trace => builder.Intersects(trace.Trace.Trace, boundsWithBorder)))
        {
            // No trace passes through this block, so no spine can attach to one and nothing is
            // loaded.
            monitor.Done();
            return OperationResult.Ok();
        }

        SpineExtractionBlock extractionBlock = new SpineExtractionBlock
        {
            Block = block,
            RegionWithBorder = regionOverlap,
            BoundsWithBorder = boundsWithBorder,
            IntensityImage = new Image(m_deviceWrapper.DeviceInstance,
                IplUtil.PixelTypeConversion(m_input.InputVoxelStorage.Extent.PixelType.Info().ComponentType),
                regionOverlap.Width, regionOverlap.Height, regionOverlap.Depth, 1, false),
            ProbabilityImage = new Image(m_deviceWrapper.DeviceInstance, calnera.ipl.PixelType.FLT32,
                regionOverlap.Width, regionOverlap.Height, regionOverlap.Depth, 1, false),
            Monitor = new SubProgressMonitor(monitor, 3)
        };

        // The intensity image keeps the input's component type, while the probability map goes
        // into a temporary image of its own type that is released when the method returns.
        TracingUtil.LoadImagedata(m_input.InputVoxelStorage, regionOverlap, m_input.InputChannel, block.Frame, extractionBlock.IntensityImage);
        monitor.Worked(0.5);
        using Image probabilityMap = new Image(m_deviceWrapper.DeviceInstance,
            IplUtil.PixelTypeConversion(m_input.ProbabilityMapVoxelStorage.Extent.PixelType.Info().ComponentType),
            regionOverlap.Width, regionOverlap.Height, regionOverlap.Depth, 1, false);
        TracingUtil.LoadImagedata(m_input.ProbabilityMapVoxelStorage, regionOverlap, m_input.ProbabilityMapChannel, block.Frame, probabilityMap);
        monitor.Worked(0.5);

        extractionBlock.ProbabilityImage.Dispose();
        // The preallocated float image is disposed before the field is overwritten with the
        // normalized copy, so only the rescaled map stays on the device.
        extractionBlock.ProbabilityImage = m_deviceWrapper.DeviceInstance.Normalize(probabilityMap, m_probabilityExtrema.Minimum, m_probabilityExtrema.Maximum);

        // A canceled block never reaches the queue, so its device images are freed here instead of
        // by the background task.
        if (monitor.IsCanceled)
        {
            extractionBlock.IntensityImage.Dispose();
            extractionBlock.ProbabilityImage.Dispose();
            return OperationResult.Canceled();
        }

        // Blocks while three blocks are already waiting, which caps how many image pairs are held
        // on the device at once.
        m_loadedBlocks.Add(extractionBlock);

        return OperationResult.Ok();
    }

    protected override OperationResult ProcessBlockCore(SpineExtractionBlock block)
    {
        // Five units: 1 for filling trace labels, 1 for intensity normalization and 3 for spine
        // extraction.
        block.Monitor.BeginTask(5);

        using Image traceLabels = new Image(m_deviceWrapper.DeviceInstance, calnera.ipl.PixelType.INT32,
            block.RegionWithBorder.Width, block.RegionWithBorder.Height, block.RegionWithBorder.Depth, 1, true);

        ParallelProgressMonitor monitor = new ParallelProgressMonitor(new SubProgressMonitor(block.Monitor, 1));
        monitor.BeginTask("Filling traces", m_session.GetLoadedObjectEditSupportCount());
        // No trace mask is needed, so the out value is discarded; traceLabels then holds each
        // trace's object id inside that trace's mask.
        FillTraceLabels(block, traceLabels, false, out RegionMask3D _, monitor);

        using Image intensity = m_deviceWrapper.DeviceInstance.Normalize(block.IntensityImage, m_extrema.Minimum, m_extrema.Maximum);
        block.Monitor.Worked(1);
        // The probability map drives spine segmentation, and the intensity, rescaled with the base
        // class's frame extrema, serves as the neck image for tracing.
        return ExtractSpines(block, traceLabels, block.ProbabilityImage, intensity, new SubProgressMonitor(block.Monitor, 3));
    }
}
