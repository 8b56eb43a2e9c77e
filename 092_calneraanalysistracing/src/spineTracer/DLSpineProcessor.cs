/*
 * Builds a per-voxel spine probability image with an ONNX model, then hands each block to the
 * shared spine extraction step. Init loads the model metadata into the settings and opens the
 * inference session, so it must run before ProcessBlock. ProcessBlock skips blocks that have no
 * usable data or no loaded traces nearby. Otherwise it loads intensity over the block grown by the
 * kernel radius, cuts that region into model-sized tiles and runs PerformDL on each, which writes
 * the chosen class's probabilities into the block's ProbabilityImage. Finished blocks go into
 * m_loadedBlocks for ProcessBlockCore, which fills trace labels, normalizes intensity and calls
 * ExtractSpines; Release closes the session.
 */
using calnera.analysis.classifier;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.operations.dl;
using calnera.analysis.preview;
using calnera.analysis.segmentation.utils;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore.edit;
using calnera.objectstore.edit.trace;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;
using calnera.processing.execution;
using Microsoft.Extensions.Logging;
using Microsoft.ML.OnnxRuntime.Tensors;
using Microsoft.ML.OnnxRuntime;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

namespace calnera.analysis.tracing.spineTracer;

/// <summary>
/// Holds one inference session per processor: Init creates it and Release finishes it, while
/// ProcessBlock and PerformDL read the model metadata kept in m_settings.
/// </summary>
class DLSpineProcessor : SpineProcessorBase
{
    private bool m_isGPUSession = false;
    private string m_pathToOnnx = null;
    private OnnxSessionWrapper m_dlSessionWrapper = null;

    private readonly PreviewLayerDescription[] m_previewLayers;

    public override ProcessingProperties ProcessingProperties { get;}

    public DLSpineProcessor(TraceEditSession session, SpineTracerInput input, BlockingCollection<ExtractedSpine> extractedSpines, PreviewLayerDescription[] previewLayers, SpineExtractionSettings settings) 
        : base(session, input, extractedSpines, settings)
    {
        // The kernel radius is derived from the maximum spine length in session pixel units, and
        // ProcessBlock grows each block by this radius on every axis.
        ProcessingProperties = new ProcessingProperties
        {
            Kernel = KernelSize.FromRadius(session.PixelSize, m_settings.MaxSpineLength),
            MaximumVoxelSizeDuringProcessing = 4,
            OverallVoxelSizeDuringProcessing = 16
        };

        m_previewLayers = previewLayers;
    }

    public override OperationResult Init(Extent extent, IProgressMonitor monitor)
    {
        var logger = AnalysisCore.LoggerFactory.CreateLogger<DLSpineProcessor>();

        // If the metadata is null or reports an error, Init returns early, so no session is
        // created and base Init never runs.
        var modelData = ModelMetaData.Load(m_settings.ModelFilePath);
        if (modelData is null || modelData.ResultStatus.IsError)
        {
            return OperationResult.Error("Failed to load model metadata");
        }

        m_settings.ONNXModelMetadata = modelData;

        // The session is stored in m_dlSessionWrapper, and PerformDL uses it for every tile.
        DLBaseRunner.CreateInferenceSession(m_settings.ModelFilePath, DLBaseRunner.GetNumberOfThreadsToUse(), logger, out m_dlSessionWrapper);

        return base.Init(extent, monitor);
    }

    public override OperationResult ProcessBlock(Block block, IProgressMonitor monitor)
    {
        // The seven progress units split into 0.5 for loading intensity, 3.5 for the tiles, and
        // 3.0 that spineBlock.Monitor keeps for the later ProcessBlockCore step.
        monitor.BeginTask(7.0);

        // Determine whether file contains relevant data in the working extent.
        // Limit data usage (if possible) to the image region that intersects with the working extent.
        var regionWithBorder = ImageRegion.Expand(block.Region, ProcessingProperties.Kernel.RadiusX, ProcessingProperties.Kernel.RadiusY, ProcessingProperties.Kernel.RadiusZ);
        
        var workingBounds = m_input.InputVoxelStorage.GetUsableDataBoundsForChannels(m_input.InputVoxelStorage.Extent.Channels).ToImageRegion();
        // Intersects also clips regionWithBorder to the usable data bounds through its out
        // parameter. A block with no overlap counts as done with Ok and is never queued.
        if (!regionWithBorder.Intersects(workingBounds, out regionWithBorder))
        {
            monitor.Done();
            return OperationResult.Ok();
        }

        var boundsWithBorder = regionWithBorder.ToGeometryBounds();
        var pixelSize = new double[] { m_input.WorkingExtent.PixelSize.X, m_input.WorkingExtent.PixelSize.Y, m_input.WorkingExtent.PixelSize.Z };
        var regionMaskBuilder = new TraceRegionMaskBuilder(pixelSize, m_inputOffsetX, m_inputOffsetY, m_inputOffsetZ, m_inputZoomX, m_inputZoomY, m_inputZoomZ);

        // The mask builder maps trace coordinates through the input offsets and zoom, so traces
        // are tested against the border-grown bounds in the same space as the image.
        bool hasTracesInWorkingRegion = m_session.GetLoadedTraceEditSupports().Any(trace => regionMaskBuilder.Intersects(trace.Trace.Trace, boundsWithBorder));
        if (!hasTracesInWorkingRegion)
        {
            monitor.Done();
            return OperationResult.Ok();
        }

        // Both images cover the clipped border region: intensity in the storage's component type,
        // probabilities as single floats. Monitor is a 3.0 share of this block's progress.
        var spineBlock = new SpineExtractionBlock
        {
            Block = block,
            RegionWithBorder = regionWithBorder,
            BoundsWithBorder = boundsWithBorder,
            IntensityImage = new Image(m_deviceWrapper.DeviceInstance, IplUtil.PixelTypeConversion(m_input.InputVoxelStorage.Extent.PixelType.Info().ComponentType),
                regionWithBorder.Width, regionWithBorder.Height, regionWithBorder.Depth),
            ProbabilityImage = new Image(m_deviceWrapper.DeviceInstance, ipl.PixelType.Sgl, regionWithBorder.Width, regionWithBorder.Height, regionWithBorder.Depth),
            Monitor = new SubProgressMonitor(monitor, 3.0)
        };

        TracingUtil.LoadImagedata(m_input.InputVoxelStorage, regionWithBorder, m_input.InputChannel, block.Frame, spineBlock.IntensityImage);
        monitor.Worked(0.5);

        // DL processing

        try
        {
            var inputShape = m_settings.ONNXModelMetadata.InputShape;

            // When the model gives no minimum overlap, the defaults are 8 voxels in X and Y and
            // none in Z.
            var minimumOverlapX = m_settings.ONNXModelMetadata.MinOverlap?.X ?? 8;
            var minimumOverlapY = m_settings.ONNXModelMetadata.MinOverlap?.Y ?? 8;
            var minimumOverlapZ = m_settings.ONNXModelMetadata.MinOverlap?.Z ?? 0;

            var completeBounds = m_input.WorkingExtent.CompleteBounds.ToImageRegion();

            var intitalDataRegion = m_input.InputVoxelStorage.GetUsableDataBoundsForChannels(m_input.InputChannels).ToImageRegion();

            // The splitter tiles regionWithBorder, within the complete working bounds, into pieces
            // the size of the model input with at least the given overlap.
            FixedRegionSplitter blockSplitter = new FixedRegionSplitter(completeBounds, regionWithBorder, inputShape.X, inputShape.Y, inputShape.Z, minimumOverlapX, minimumOverlapY, minimumOverlapZ);
            var splitTotalCount = blockSplitter.SplitCount;

            var blockMonitor = new SubProgressMonitor(monitor, 3.5);
            blockMonitor.BeginTask(splitTotalCount);

            for (int currentSplit = 0; currentSplit < blockSplitter.SplitCount; currentSplit++)
            {
                var tile = blockSplitter.GetSplit(currentSplit);
                // The tile is grown to at least the model input size inside the usable data
                // region, so the model always gets full-size input; only the inner tile is written
                // back.
                var tileWithBorder = RegionUtils.MaintainMinimumDimensionSize(tile, intitalDataRegion, inputShape.X, inputShape.Y, inputShape.Z);

                PerformDL(spineBlock, tile, tileWithBorder, new SubProgressMonitor(blockMonitor, 1));

                // Cancellation is checked after each tile. Both images are disposed here because a
                // canceled block is never queued.
                if (monitor.IsCanceled)
                {
                    spineBlock.ProbabilityImage.Dispose();
                    spineBlock.IntensityImage.Dispose();

                    return OperationResult.Canceled();
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure during tiling or inference disposes both images and returns the
            // exception as an error.
            spineBlock.IntensityImage.Dispose();
            spineBlock.ProbabilityImage.Dispose();
            return OperationResult.Error(ex.Message, ex);
        }

        // Only blocks whose tiles all completed reach the queue that ProcessBlockCore consumes.
        m_loadedBlocks.Add(spineBlock);

        return OperationResult.Ok();
    }

    /// <summary>
    /// Reads tileWithBorder from its origin into a tensor and maps intensity from the m_extrema
    /// range to the model's expected range, which defaults to -1..1. It then runs the session,
    /// copies class ClassIndex over the tile's area out of the second output, and writes it into
    /// ProbabilityImage at the tile's offset.
    /// </summary>
    private void PerformDL(SpineExtractionBlock spineBlock, ImageRegion tile, ImageRegion tileWithBorder, IProgressMonitor monitor)
    {
        monitor.BeginTask(6);

        int channelIndex = 0;
        float expectedMin = m_settings.ONNXModelMetadata.ExpectedMinRange ?? -1.0f;
        float expectedMax = m_settings.ONNXModelMetadata.ExpectedMaxRange ?? 1.0f;

        int batchSize;
        // A batch size of -1 in the model shape leaves the batch open, so the user preference
        // decides it.
        if (m_settings.ONNXModelMetadata.InputShape.B == -1)
        {
            batchSize = DLPreferences.BatchSize;
        }
        else
        {
            batchSize = m_settings.ONNXModelMetadata.InputShape.B;
        }

        var inputTensor = TensorArrayHelper.Create5DTensorArray(m_settings.ONNXModelMetadata.InputShape, batchSize, m_settings.ONNXModelMetadata.IsTensorFlow);
        var mapper = new IntensityMapper((float)m_extrema.Minimum, (float)m_extrema.Maximum, expectedMin, expectedMax);

        DLBaseRunner.ReadImageData(m_input.InputVoxelStorage, m_input.InputChannels, m_settings.ONNXModelMetadata,
            mapper, tileWithBorder.Left, tileWithBorder.Top, tileWithBorder.Front,
            spineBlock.Block.Frame, channelIndex, inputTensor, monitor.Token);

        monitor.Worked();

        // The input name comes from the metadata if present, otherwise from the session's first
        // declared input.
        string label = m_settings.ONNXModelMetadata.InputName ?? m_dlSessionWrapper.Session.InputMetadata.Keys.First();
        Tensor<float> inputTensor4dIfNeeded = TensorArrayHelper.Reshape5DTensorTo4DIfNeeded(inputTensor, m_settings.ONNXModelMetadata.IsTensorFlow, m_settings.ONNXModelMetadata.Is3D);

        using var segResult = m_dlSessionWrapper.Session.Run(new NamedOnnxValue[] { NamedOnnxValue.CreateFromTensor(label, inputTensor4dIfNeeded) });

        monitor.Worked(4);

        // The second output of the run is taken as the probability map.
        var probabilityTensor = segResult.ElementAt(1).AsTensor<float>();

        var totalVoxelCount = tile.Volume;

        // These are the tile's position inside the grown tile. For example, with tile.Left 40 and
        // tileWithBorder.Left 32, tensor column x+8 feeds output column x.
        int outputOffsetX = tile.Left - tileWithBorder.Left;
        int outputOffsetY = tile.Top - tileWithBorder.Top;

        int cIndex = m_settings.ClassIndex;

        float[] data = new float[totalVoxelCount];
        // TensorFlow output is indexed as batch, row, column, class; the other layout is batch,
        // class, row, column. channelIndex 0 picks the first batch entry in both.
        if (m_settings.ONNXModelMetadata.IsTensorFlow)
        {
            for (int z = 0; z < tile.Height; ++z)
            {
                for (int y = 0; y < tile.Width; ++y)
                {
                    data[y + z * tile.Width] = probabilityTensor[channelIndex, z + outputOffsetY, y + outputOffsetX, cIndex];
                }
            }
        }
        else
        {
            for (int y = 0; y < tile.Height; ++y)
            {
                for (int x = 0; x < tile.Width; ++x)
                {
                    data[x + y * tile.Width] = probabilityTensor[channelIndex, cIndex, y + outputOffsetY, x + outputOffsetX];
                }
            }
        }

        // The tile is placed relative to the block's border region. For example, with tile.Left 40
        // and RegionWithBorder.Left 10, writing starts at x 30.
        int offsetX = tile.Left - spineBlock.RegionWithBorder.Left;
        int offsetY = tile.Top - spineBlock.RegionWithBorder.Top;
        int offsetZ = tile.Front - spineBlock.RegionWithBorder.Front;

        spineBlock.ProbabilityImage.Write(0, offsetX, offsetY, offsetZ, tile.Width, tile.Height, tile.Depth, data);

        monitor.Done();
    }

    /// <summary>
    /// Progress is 0.9 for filling trace labels, 0.1 after the fill, and 3 for extraction, which
    /// totals the four units begun here.
    /// </summary>
    protected override OperationResult ProcessBlockCore(SpineExtractionBlock block)
    {
        block.Monitor.BeginTask(4);

        using var traceLabels = new Image(m_deviceWrapper.DeviceInstance, ipl.PixelType.UShort, block.RegionWithBorder.Width, block.RegionWithBorder.Height, block.RegionWithBorder.Depth, 1, true);

        var traceMonitor = new ParallelProgressMonitor(new SubProgressMonitor(block.Monitor, 0.9));
        traceMonitor.BeginTask("Filling traces", m_session.GetLoadedObjectEditSupportCount());

        // Labels are filled on a separate task that is waited on at once. Passing false means no
        // trace mask is requested, so the out value is discarded.
        Task.Factory.StartNew(() => FillTraceLabels(block, traceLabels, false, out _, traceMonitor)).Wait();
        if (block.Monitor.IsCanceled)
        {
            return OperationResult.Canceled();
        }

        // Intensity is normalized with the extrema also used for the model input. The finally
        // block disposes it after extraction, while ProbabilityImage is passed as is.
        var normalizedIntensityImage = m_deviceWrapper.DeviceInstance.Normalize(block.IntensityImage, m_extrema.Minimum, m_extrema.Maximum);

        try
        {
            block.Monitor.Worked(0.1);

            return ExtractSpines(block, traceLabels, block.ProbabilityImage, normalizedIntensityImage, new SubProgressMonitor(block.Monitor, 3));
        }
        finally
        {
            normalizedIntensityImage?.Dispose();
        }
    }

    public override OperationResult Release(Extent extent, bool cleanUpOnly, IProgressMonitor monitor)
    {
        // The session wrapper is finished through its reference before base cleanup runs.
        DLBaseRunner.Finish(m_pathToOnnx, ref m_dlSessionWrapper);
        return base.Release(extent, cleanUpOnly, monitor);
    }
}
