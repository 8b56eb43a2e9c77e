/*
 * Runs an image-to-image ONNX model over a voxel storage tile by tile and writes the predictions
 * either into an output storage or into a preview result. Prepare must come first: RunCore returns
 * an error if Prepare left no session. Run or RunPreview then picks the output target and calls
 * RunCore, and Finish passes the model path and session to DLBaseRunner.Finish. In RunCore, each
 * time point goes through three tasks linked by bounded blocking collections: one reads tiles, one
 * runs inference and one writes results. With tile blending on, results first go to a temporary
 * float document, which is then copied to the target in 4096 by 4096 pieces.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preview;
using calnera.browser;
using static calnera.Browser;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.processing.settings;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace calnera.analysis.operations.dl;

/// <summary>
/// Holds state between calls: Prepare stores the session, the model path and the processing flags,
/// and Run or RunPreview store the output target that RunCore writes to.
/// </summary>
public class DLImageToImageOperationRunner
{
    /// <summary>
    /// Filled by RunCore from the inference info and then read for overlaps, tile shape and output
    /// channel count.
    /// </summary>
    private ModelMetaData m_metadata;

    private VoxelStorage m_outputStorage;
    private PreviewResult m_previewResult;
    /// <summary>
    /// Passed to WriteToPreviewResult so that preview writes can cover the full depth rather than
    /// one slice.
    /// </summary>
    private bool m_3DPreview;
    /// <summary>
    /// Set in Prepare, then reused in RunCore by the per-frame preparation, so Prepare must have
    /// run first.
    /// </summary>
    private ProcessingFlags m_processingFlags;
    private string m_pathToOnnx;
    private OnnxSessionWrapper m_sessionWrapper;
    /// <summary>
    /// Computed once when the runner is built and handed to DLBaseRunner.Prepare to size the ONNX
    /// session's threading.
    /// </summary>
    private readonly int m_numberOfAvailableThreadsForProcessing = DLBaseRunner.GetNumberOfThreadsToUse();

    /// <summary>
    /// Builds the ONNX session and, unless normalization works per time point, gathers
    /// normalization statistics over the whole storage; the returned result gathers messages from
    /// both steps.
    /// </summary>
    public OperationResult Prepare([NotNull] VoxelStorage inputStorage,
                                   [NotNull] ChannelIdentifierWithComponent[] channels,
                                   [NotNull] DLImageToImageSettings settings,
                                   [NotNull] ValidatedDLONNXInferenceInfo info,
                                   bool isPreview,
                                   [NotNull] IProgressMonitor monitor)
    {
        m_processingFlags = isPreview ? ProcessingFlags.Preview : ProcessingFlags.None;
        var pipelineLogger = AnalysisCore.LoggerFactory.CreateLogger<DLImageToImageOperation>();

        // Initialize the ONNX Runtime runner (execution provider, config, session)
        var result = DLBaseRunner.Prepare(settings, info, m_numberOfAvailableThreadsForProcessing, pipelineLogger,
                                          out m_pathToOnnx, out m_sessionWrapper);
        // A missing wrapper or session ends preparation here, before any statistics work is
        // started.
        if (m_sessionWrapper?.Session == null)
        {
            return OperationResult.Error("Failed to create ONNX Runtime session.");
        }

        // If needed: Calculate statistical values for the whole storage
        if (settings.Normalization != DLNormalizationMode.DataRangeTimePoint)
        {
            // Passing -1 as the time point makes this a whole-storage pass; in per-time-point mode
            // the statistics come later from PrepareFrame inside RunCore instead.
            result += DLBaseRunner.PrepareGlobalNormalization(inputStorage, -1, channels, settings, info, m_processingFlags, monitor);
        }

        return result;
    }

    /// <summary>
    /// Sets the preview result as the write target; the caller supplies both the full bounds and
    /// the working extent, so a preview can process only part of the data.
    /// </summary>
    internal OperationResult RunPreview([NotNull] VoxelStorage inputStorage,
                                        [NotNull] ChannelIdentifierWithComponent[] channels,
                                        [NotNull] PreviewResult previewResult,
                                        [NotNull] Bounds4D fullBounds,
                                        [NotNull] Bounds4D workingExtentBounds,
                                        [NotNull] DLImageToImageSettings settings,
                                        [NotNull] ValidatedDLONNXInferenceInfo info,
                                        [NotNull] ChannelIdentifier[] outputChannels,
                                        bool provide3DPreview,
                                        [NotNull] IProgressMonitor monitor)
    {
        m_previewResult = previewResult;
        m_3DPreview = provide3DPreview;
        return RunCore(inputStorage, channels, fullBounds, workingExtentBounds, settings, info, outputChannels, monitor);
    }

    /// <summary>
    /// Sets the voxel storage as the target and processes the storage's cropped bounds, with its
    /// complete bounds as the frame of reference for tiling.
    /// </summary>
    public OperationResult Run([NotNull] VoxelStorage inputStorage,
                               [NotNull] ChannelIdentifierWithComponent[] channels,
                               [NotNull] VoxelStorage outputStorage,
                               [NotNull] DLImageToImageSettings settings,
                               [NotNull] ValidatedDLONNXInferenceInfo info,
                               [NotNull] ChannelIdentifier[] outputChannels,
                               [NotNull] IProgressMonitor monitor)
    {
        m_outputStorage = outputStorage;
        return RunCore(inputStorage, channels, inputStorage.Extent.CompleteBounds, inputStorage.Extent.CroppedBounds, settings, info, outputChannels, monitor);
    }

    /// <summary>
    /// For each time point in bounds, prepares the frame and runs the read, infer and write
    /// pipeline. It returns Ok once every frame is done, Canceled if the monitor was canceled, or
    /// Error on the first failure, which skips the remaining frames.
    /// </summary>
    private OperationResult RunCore([NotNull] VoxelStorage inputStorage,
                                    [NotNull] ChannelIdentifierWithComponent[] channels,
                                    [NotNull] Bounds4D fullBounds,
                                    [NotNull] Bounds4D bounds,
                                    [NotNull] DLImageToImageSettings settings,
                                    [NotNull] ValidatedDLONNXInferenceInfo info,
                                    [NotNull] ChannelIdentifier[] outputChannels,
                                    [NotNull] IProgressMonitor monitor)
    {
        #region Checks and preparations

        if (m_sessionWrapper?.Session == null)
        {
            return OperationResult.Error("ONNX Runtime session is not initialized.");
        }

        // At least one target is required; when both are set, the write loop below prefers the
        // preview result.
        if (m_outputStorage == null && m_previewResult == null) {
            return OperationResult.Error("No output storage or preview result defined.");
        }

        // Metadata
        m_metadata = info.ONNXModelMetadata;
        var inputPixelType = inputStorage.GetPixelType();

        // Z overlap comes from the settings only for a 3D model with customized settings. For
        // example, a 2D model with customizing on still uses the metadata Z overlap, or 0 if it
        // has none. X and Y come from the settings whenever customizing is on.
        int overlapZ = m_metadata.Is3D && settings.CustomizeSettings ? settings.MinOverlapZ ?? 0 : (m_metadata.MinOverlap?.Z ?? 0);
        int overlapX = !settings.CustomizeSettings ? m_metadata.MinOverlap?.X ?? 0 : settings.MinOverlapX;
        int overlapY = !settings.CustomizeSettings ? m_metadata.MinOverlap?.Y ?? 0 : settings.MinOverlapY;
        // The metadata's own status is checked only after the overlaps are read, so a failed
        // metadata load still returns its message as the error.
        var result = m_metadata.ResultStatus;
        if (result.IsError)
        {
            return OperationResult.Error(result.Message);
        }

        // Without a named input in the metadata, the first input the session reports is fed.
        string modelInputName = m_metadata.InputName ?? m_sessionWrapper.Session.InputMetadata.Keys.First();
        int targetWidth = m_metadata.InputShape.X;
        int targetHeight = m_metadata.InputShape.Y;
        int targetDepth = m_metadata.InputShape.Z;

        // Cuts the working region into tiles of the model's input shape, overlapping by the chosen
        // amounts, inside the full region.
        var splitter = new FixedRegionSplitter(fullBounds.ToImageRegion(),
                                               bounds.ToImageRegion(),
                                               targetWidth,
                                               targetHeight,
                                               targetDepth,
                                               overlapX,
                                               overlapY,
                                               overlapZ)
        ;

        // Region of usable data across all channels of the storage; it is passed to the reader and
        // to the blending writer.
        var preferredRegion = inputStorage.GetUsableDataBoundsForChannels(inputStorage.Extent.Channels).ToImageRegion();
        // Without customization, the input range defaults to 0 to 1 when the metadata leaves it
        // open, and the same holds for the prediction range below.
        float minInputValue = !settings.CustomizeSettings ? info.ONNXModelMetadata.ExpectedMinRange ?? 0 : settings.MinValue;
        float maxInputValue = !settings.CustomizeSettings ? info.ONNXModelMetadata.ExpectedMaxRange ?? 1 : settings.MaxValue;
        float minPrediction = !settings.CustomizeSettings ? info.ONNXModelMetadata.MinPrediction ?? 0 : settings.MinPrediction;
        float maxPrediction = !settings.CustomizeSettings ? info.ONNXModelMetadata.MaxPrediction ?? 1 : settings.MaxPrediction;
        float outputMin = settings.CustomizeOutputRange ? settings.OutputMinValue : 0f;
        // The output range defaults to 0 up to the maximum of the input pixel type, so with UInt16
        // input the mapper maps the prediction range onto 0 to 65535.
        float outputMax = settings.CustomizeOutputRange ? settings.OutputMaxValue : GetPixelTypeMaxValue(inputPixelType);
        var outputIntensityMapper = new IntensityMapper(minPrediction, maxPrediction, outputMin, outputMax);

        var generalStopwatch = Stopwatch.StartNew();

        #endregion

        // Both ends of the time range are included, so T1 = T2 processes one frame.
        for (int t = bounds.T1; t <= bounds.T2; t++)
        {
            // Integer division gives whole batches per time point. For example, 100 splits with a
            // batch of 8 and 3 time points give 12 * 3 + 2 = 38 steps.
            monitor.BeginTask(splitter.SplitCount / info.CustomNumOfBatch * bounds.SizeT + 2);
            monitor.Worked();

            // Per-frame statistics are computed with a null monitor, so this step adds no progress
            // of its own.
            DLBaseRunner.PrepareFrame(inputStorage, t, channels, settings, info, m_processingFlags, new NullProgressMonitor());

            // Float32 scratch image with one channel per model output, the cropped 2D bounds and
            // the working depth; it is created again for each time point.
            var tempImage = DocumentHandler.createTemporaryDocument(new StackDescription(new("temp", m_metadata.OutputShape.C, PixelType.Float32, 1, bounds.SizeZ, inputStorage.Extent.CroppedBounds.Bounds2D)));
            var tempScope = tempImage.ImageContainer.GetImageAt(0);

            // The finally below releases the temporary document even when an error return leaves
            // the loop.
            try
            {
                using BlockingCollection<BatchBlockDef> readImageCollections = new BlockingCollection<BatchBlockDef>(info.CustomNumOfBatch * 2);
                using BlockingCollection<BatchBlockDef> resultStorageCollections = new BlockingCollection<BatchBlockDef>(info.CustomNumOfBatch * 2);
                // Both collections are bounded at twice the batch count, so the reader blocks once
                // it is that far ahead of inference, which caps buffered tile memory.
                try
                {
                    // Producer: reads normalized input tiles for time point t into the first
                    // collection.
                    var taskReadFile = Task.Factory.StartNew(() => DLBaseRunner.ReadBlocks(readImageCollections, inputStorage, channels, t, preferredRegion, splitter, info, minInputValue, maxInputValue, monitor.Token));
                    // Takes read batches, runs the session on them and puts result batches into
                    // the second collection.
                    var taskProcess = Task.Factory.StartNew(() => DLBaseRunner.ProcessBlocks(m_sessionWrapper.Session, readImageCollections, resultStorageCollections, modelInputName, info, monitor.Token));
                    // Consumer of the result batches; it also copies the blended result to the
                    // target after the last batch.
                    var taskWriteResult = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // IsCompleted is true only after adding has ended and the collection
                            // is empty, so the loop drains every result before exiting. TryTake
                            // without a timeout returns at once when nothing is ready.
                            while (!resultStorageCollections.IsCompleted && !monitor.IsCanceled)
                            {
                                if (resultStorageCollections.TryTake(out var batch))
                                {
                                    // Batches without tiles or results are skipped and count no
                                    // progress.
                                    if (batch.Tiles == null || batch.Tiles.Length == 0 || batch.ResultImages == null)
                                    {
                                        continue;
                                    }

                                    var stopWatchWriting = Stopwatch.StartNew();
                                    for (int i = 0; i < batch.Tiles.Length; i++)
                                    {
                                        // The target is chosen per tile in this order: the
                                        // blending scratch image, then the preview, then the
                                        // output storage.
                                        if (settings.ApplyTileBlending && tempScope != null)
                                        {
                                            DLBaseRunner.WriteToTempDocument(splitter, preferredRegion, batch.Tiles[i], outputChannels, i, info, batch.ResultImages, tempScope);
                                        }
                                        else if (m_previewResult != null)
                                        {
                                            DLBaseRunner.WriteToPreviewResult(batch.Tiles[i].Tile, batch.Tiles[i].TileWithBorder, outputChannels, i, info, outputIntensityMapper, batch.ResultImages, m_previewResult, m_3DPreview);
                                        }
                                        else if (m_outputStorage != null)
                                        {
                                            DLBaseRunner.WriteToVoxelStorage(batch.Tiles[i].Tile, batch.Tiles[i].TileWithBorder, outputChannels, batch.Tiles[i].Timepoint, i,
                                                                             info, outputIntensityMapper, batch.ResultImages, m_outputStorage, inputPixelType);
                                        }
                                    }

                                    monitor.Worked();
                                    // Each batch is disposed as soon as all of its tiles are
                                    // written, which releases its result images.
                                    batch.Dispose();
                                }
                            }

                            // Region Blending Temp Scope to ouput (only if required)
                            if (settings.ApplyTileBlending && tempScope != null)
                            {
                                // The buffer holds one 4096 by 4096 plane, the exact size of each
                                // piece made by the splitter below with depth 1, so one channel of
                                // any piece fits.
                                float[] buffer = new float[4096 * 4096];
                                var tempAccess = PixelAccessor.Get2D(tempScope, null);
                                var tempExtent = tempScope.Bounds;
                                var writeRegionSplitter = new RegionSplitter(new ImageRegion(tempExtent.X, tempExtent.Y, tempExtent.Z, tempExtent.SizeX, tempExtent.SizeY, tempExtent.SizeZ), 4096, 4096, 1);
                                // Blended preview data is written into the first preview layer
                                // only.
                                var previewAccessFirstLayerId = m_previewResult?.LayerDescriptions.FirstOrDefault()?.Id;
                                float[,,] previewData = null;
                                foreach (var tile in writeRegionSplitter.GetSplits())
                                {
                                    var rectContainer = new Rectangle(tile.Left, tile.Top, tile.Width, tile.Height);
                                    var tileFront = tile.Front;
                                    for (int c = 0; c < m_metadata.OutputShape.C; c++)
                                    {
                                        // A null output channel marks a model output that is not
                                        // kept, so it is neither read nor written.
                                        if (outputChannels[c] == null)
                                        {
                                            continue;
                                        }

                                        // Loads one channel of the current piece from the scratch
                                        // image into the buffer.
                                        tempAccess.ReadArray(tempExtent.Bounds2D, rectContainer, buffer, 0, tileFront, c);
                                        if (m_previewResult != null && m_previewResult.TryGetData(c, previewAccessFirstLayerId, out previewData))
                                        {
                                            // The accessor reads the buffer in row-major order.
                                            // For example, with a tile width of 4096, x = 10 and y
                                            // = 2 give index 10 + 2 * 4096 = 8202.
                                            DLBaseRunner.WritePreviewImageDataCore(m_previewResult.Extent.CroppedBounds,
                                                                                   previewData,
                                                                                   rectContainer,
                                                                                   tileFront,
                                                                                   rectContainer,
                                                                                   0,
                                                                                   0,
                                                                                   (channel, x, y, z) => buffer[x + y * tile.Width + z * tile.Width * tile.Height + channel * tile.Width * tile.Height * tile.Depth],
                                                                                   outputIntensityMapper);
                                        }
                                        else if (m_outputStorage != null)
                                        {
                                            // The same buffer layout is used for the voxel
                                            // storage, which writes at time point t and maps
                                            // values through the output mapper.
                                            DLBaseRunner.WriteFromTempScopeToVoxelStorage(m_outputStorage, rectContainer, outputChannels[c], t, tileFront, outputIntensityMapper, 0, 0, (channel, x, y, z) => buffer[x + y * tile.Width + z * tile.Width * tile.Height + channel * tile.Width * tile.Height * tile.Depth], inputPixelType);
                                        }
                                    }
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            //thrown by the cancel token inside the foreach
                        }
                        catch (Exception)
                        {
                            // Marking the results as complete makes any later add by the
                            // processing task throw instead of blocking on a full collection, so
                            // the other tasks can end after this failure.
                            resultStorageCollections.CompleteAdding();
                            throw;
                        }
                    });

                    Task[] tasks = [taskReadFile, taskProcess, taskWriteResult];
                    // Blocks until the reader, the processor and the writer have all ended; a
                    // failure in any of them reaches the catch blocks below.
                    Task.WaitAll(tasks);
                }
                catch (OperationCanceledException)
                {
                    // Nothing to do here
                    continue;
                }
                catch (Exception ex)
                {
                    // Every failure except cancellation is logged with its exception before the
                    // result is returned.
                    AnalysisCore.LoggerFactory.CreateLogger<DLImageToImageOperation>().LogError(AnalysisEventIds.OperationsDL_ImageToImageRunnerFailed, ex, "DLImageToImageOperation failed.");
                    // An out-of-memory failure on a GPU session is detected from the exception
                    // text and reported with a hint to turn off GPU acceleration.
                    if (ex.Message.Contains("Failed to allocate memory for requested buffer") && m_sessionWrapper.IsGPUSession)
                    {
                        return OperationResult.Error("Not enough GPU memory. Disable GPU acceleration (see “Preferences > Analysis > Machine Learning”).");
                    }

                    return OperationResult.Error("Unexpected error. See the error log for more info.", ex);
                }
            }
            finally { DocumentHandler.releaseTemporaryDocument(tempImage); }
        }

        // Cancellation is checked only after the time loop ends, so a canceled run reports
        // Canceled rather than Ok.
        if (monitor.IsCanceled)
        {
            return OperationResult.Canceled();
        }

        return OperationResult.Ok();
    }

    /// <summary>
    /// Returns the maximum intensity of a pixel in the image.
    /// </summary>
    /// <param name="pixelType">The current <see cref="PixelType"> of the input image.</param>
    public static float GetPixelTypeMaxValue(PixelType pixelType)
    {
        // Pixel types not listed here fall back to the byte maximum of 255, and Float32 images use
        // 1.0 as their full scale.
        return pixelType switch
        {
            PixelType.UInt8 => byte.MaxValue,
            PixelType.UInt16 => ushort.MaxValue,
            PixelType.UInt32 => uint.MaxValue,
            PixelType.Float32 => 1.0f,
            _ => byte.MaxValue,
        };
    }

    /// <summary>
    /// Call once processing is complete; it passes the model path and the session to
    /// DLBaseRunner.Finish.
    /// </summary>
    public void Finish()
    {
        DLBaseRunner.Finish(m_pathToOnnx, ref m_sessionWrapper);
    }
}

/// <summary>
/// Input configuration object for ONNX model inference. Carries the batch size,
/// the extrema cache and the loaded ONNX model metadata.
/// </summary>
public class DLONNXInferenceInfo
{
    /// <summary>
    /// The final model metadata. Will not be changed during the processing run.
    /// </summary>
    public ModelMetaData ONNXModelMetadata { get; set; }

    /// <summary>
    /// If a model supports different batch sizes, this can be specified and stored here.
    /// </summary>
    public int CustomNumOfBatch { get; set; }
    /// <summary>
    /// The extrema cache to be used for min/max normalization
    /// </summary>
    public ExtremaCacheHandler ExtremaCache { get; set; }
}

/// <summary>
/// Validated counterpart of <see cref="DLONNXInferenceInfo"/> consumed by the runners.
/// Carries the same fields as required properties.
/// </summary>
public class ValidatedDLONNXInferenceInfo
{
    /// <summary>
    /// The final model metadata. Will not be changed during the processing run.
    /// </summary>
    public required ModelMetaData ONNXModelMetadata { get; set; }
    /// <summary>
    /// If a model supports different batch sizes, this can be specified and stored here.
    /// </summary>
    public required int CustomNumOfBatch { get; set; }
    /// <summary>
    /// The extrema cache to be used for min/max normalization
    /// </summary>
    public required ExtremaCacheHandler ExtremaCache { get; set; }
}

/// <summary>
/// Segmentation-flavoured <see cref="DLONNXInferenceInfo"/> that additionally carries
/// the metadata of the AI segmentation model.
/// </summary>
public class DLSegmentationInfo : DLONNXInferenceInfo
{
    /// <summary>
    /// Metadata of the AI segmentation model belonging to the current operation
    /// </summary>
    public calnera.analysis.DL.docker.AIModelMetadata AIModelMetadata { get; set; }
}
