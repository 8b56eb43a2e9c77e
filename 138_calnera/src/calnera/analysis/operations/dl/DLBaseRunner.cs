/*
 * Runs an ONNX deep-learning model over voxel images. It checks the model and its metadata,
 * creates a GPU or CPU inference session, and prepares intensity normalisation. It then reads
 * image tiles into input tensors, runs inference, and writes predictions to storage, to a blending
 * scratch image or to a preview. The prepare methods fill the ExtremaCacheHandler held in
 * ValidatedDLONNXInferenceInfo, which the reading methods need for every channel and timepoint.
 * ReadBlocks and ProcessBlocks form a producer–consumer pipeline over BlockingCollection
 * instances, and each signals completion downstream with CompleteAdding.
 */
using System.Collections.Concurrent;
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.analysis.runner;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.utils;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;
using Microsoft.Extensions.Logging;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System.Diagnostics;
using System.Drawing;

namespace calnera.analysis.operations.dl
{
    /// <summary>
    /// Stateless helpers: all shared state lives in the arguments, mainly the inference info and
    /// its extrema cache.
    /// </summary>
    public static class DLBaseRunner
    {
        /// <summary>
        /// Checks, in order, that a path is given, that the file exists and that metadata is
        /// present, then turns metadata errors into an error result. Warnings from the metadata's
        /// own status and from ModelMetaData.Validate are merged into one warning. If the
        /// validation message is empty, the status message is used alone. Otherwise both are joined
        /// by a blank line and leading or trailing line breaks are trimmed, so an empty status
        /// message leaves just the validation text.
        /// </summary>
        public static OperationResult ValidateModel(string modelFilePath, ModelMetaData metadata)
        {
            if (string.IsNullOrEmpty(modelFilePath))
            {
                return OperationResult.Error("No model specified.");
            }
            if (!File.Exists(modelFilePath))
            {
                return OperationResult.Error("Model not found.");
            }
            if (metadata == null)
            {
                return OperationResult.Error("Metadata not available!");
            }

            // The metadata's own load status is checked before structural validation, so a load
            // error is reported with its original message.
            OperationResult resultStatus = metadata.ResultStatus;
            if (resultStatus.IsError)
            {
                return OperationResult.Error(resultStatus.Message);
            }
            OperationResult opRes = ModelMetaData.Validate(metadata);
            if (opRes.IsError)
            {
                return OperationResult.Error(opRes.Message);
            }
            if (opRes.IsOk && opRes.HasWarning || resultStatus.IsOk && resultStatus.HasWarning)
            {
                return OperationResult.Warning((string.IsNullOrEmpty(opRes.Message) ? resultStatus.Message : (resultStatus.Message + "\r\n\r\n" + opRes.Message)).Trim('\r', '\n'));
            }
            return OperationResult.Ok();
        }

        /// <summary>
        /// Resolves the model file, fixes the batch count and opens a session. A zipped model is
        /// extracted first, and its path is returned in modelPath so Finish can delete it. An
        /// unzipped model leaves modelPath null, and Finish then deletes nothing.
        /// </summary>
        public static OperationResult Prepare(DLONNXSettings settings, ValidatedDLONNXInferenceInfo inferenceInfo, int maxProcessingThreads, ILogger logger, out string modelPath, out OnnxSessionWrapper sessionWrapper)
        {
            sessionWrapper = null;
            modelPath = null;
            string modelFilePath = settings.ModelFilePath;
            if (ModelMetaData.IsZippedModel(settings.ModelFilePath))
            {
                modelPath = ExtractONNXPath.Run(settings.ModelFilePath);
                if (modelPath == null)
                {
                    return OperationResult.Error("Couldn't load the model.");
                }
                modelFilePath = modelPath;
            }
            if (string.IsNullOrEmpty(modelFilePath))
            {
                return OperationResult.Error("No model specified.");
            }
            var modelShape = inferenceInfo.ONNXModelMetadata.InputShape;
            // A batch dimension of -1 is not fixed by the model, so 3D models use one sample per
            // batch and others use the BatchSize preference; any other value is used as is.
            // Example: B = -1 in 2D with BatchSize 8 gives 8; B = 4 gives 4. ReadBlocks and
            // ReadBlock size their tensors and blocks from this value.
            inferenceInfo.CustomNumOfBatch = modelShape.B == -1 ? (inferenceInfo.ONNXModelMetadata.Is3D ? 1 : DLPreferences.BatchSize) : modelShape.B;
            return CreateInferenceSession(modelFilePath, maxProcessingThreads, logger, out sessionWrapper);
        }

        /// <summary>
        /// Fills the extrema cache with the intensity range used to normalise each channel before
        /// any frame is read. In preview mode, a cache that already covers these channels at this
        /// timepoint is reused without further work. Progress for this step runs through a
        /// sub-monitor of weight 2.0.
        /// </summary>
        public static OperationResult PrepareGlobalNormalization(VoxelStorage storage, int timepoint, ChannelIdentifierWithComponent[] channels, DLONNXSettings settings, ValidatedDLONNXInferenceInfo inferenceInfo, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            ExtremaCacheHandler extremaCache = inferenceInfo.ExtremaCache;
            bool calcPreview = processingFlags.HasFlag(ProcessingFlags.Preview);
            if (calcPreview && extremaCache.IsCached(channels, timepoint))
            {
                return OperationResult.Ok();
            }
            SubProgressMonitor subProgressMonitor = new SubProgressMonitor(monitor, 2.0);
            switch (settings.Normalization)
            {
                case DLNormalizationMode.DataRangeGlobal:
                    // Global range: extrema are computed over the whole storage extent, across all
                    // timepoints; the timepoint argument -1 is not used in this mode.
                    extremaCache.AggregateOverTimepoints = true;
                    CalculateChannelsExtrema(storage, -1, channels, processingFlags, extremaCache, subProgressMonitor);
                    break;
                case DLNormalizationMode.DataRangeTimePoint:
                    // NOTE: We calculate the "local" extrema in PrepareFrame
                    subProgressMonitor.Done();
                    break;
                // Fallback for any mode not named in the switch, even though it sits before
                // Manual. It uses 0 up to the restricted maximum of the first channel's pixel type
                // as one range for all channels and timepoints.
                default:
                    {
                        double maxValueRestricted = channels[0].Channel.PixelType.Info().MaxValueRestricted;
                        extremaCache.AggregateOverChannels = true;
                        extremaCache.AggregateOverTimepoints = true;
                        extremaCache.SetData(new Extrema
                        {
                            Minimum = 0,
                            Maximum = maxValueRestricted
                        });
                        subProgressMonitor.Done();
                        break;
                    }
                // Manual mode shares the user-supplied minimum and maximum across all channels and
                // timepoints.
                case DLNormalizationMode.Manual:
                    extremaCache.AggregateOverChannels = true;
                    extremaCache.AggregateOverTimepoints = true;
                    extremaCache.SetData(new Extrema
                    {
                        Minimum = settings.MinNormalization,
                        Maximum = settings.MaxNormalization
                    });
                    subProgressMonitor.Done();
                    break;
            }
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            // Resets progress so the preview computation that follows reports from zero.
            if (calcPreview)
            {
                monitor.SetWorkDone(0.0);
                monitor.Task = "Calculating Preview";
            }
            // Success requires cache entries for the requested channels at this timepoint,
            // whichever mode produced them.
            if (extremaCache == null || !extremaCache.IsCached(channels, timepoint))
            {
                return OperationResult.Error("Could not prepare.");
            }
            inferenceInfo.ExtremaCache = extremaCache;
            return OperationResult.Ok();
        }

        /// <summary>
        /// Per-frame step that relies on PrepareGlobalNormalization having run. Only per-timepoint
        /// normalisation computes extrema here, and only for this timepoint. The other modes must
        /// already have filled the cache, otherwise the final check reports an error.
        /// </summary>
        public static OperationResult PrepareFrame(VoxelStorage storage, int timepoint, ChannelIdentifierWithComponent[] channels, DLONNXSettings settings, ValidatedDLONNXInferenceInfo inferenceInfo, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            ExtremaCacheHandler extremaCache = inferenceInfo.ExtremaCache;
            bool calcPreview = processingFlags.HasFlag(ProcessingFlags.Preview);
            if (calcPreview && extremaCache.IsCached(channels, timepoint))
            {
                return OperationResult.Ok();
            }
            if (settings.Normalization == DLNormalizationMode.DataRangeTimePoint)
            {
                CalculateChannelsExtrema(storage, timepoint, channels, processingFlags, extremaCache, monitor);
            }
            if (monitor.IsCanceled)
            {
                return OperationResult.Canceled();
            }
            if (extremaCache == null || !extremaCache.IsCached(channels, timepoint))
            {
                return OperationResult.Error("Could not prepare frame.");
            }
            inferenceInfo.ExtremaCache = extremaCache;
            return OperationResult.Ok();
        }

        /// <summary>
        /// Tries to reserve a CUDA device for one session through the exclusive-usage factory.
        /// Returns false without creating anything when CUDA for ONNX is not in effect or no device
        /// is found. It also returns false when the factory yields no session, in which case
        /// sessionWrapper may still be non-null with a null Session. The caller then has to build a
        /// CPU session itself.
        /// </summary>
        public static bool TryCreateExclusiveGPUSession(string model, ILogger logger, out ExclusiveCudaUsageWrapper sessionWrapper)
        {
            sessionWrapper = null;
            if (!AnalysisCore.Preferences.GetPreferences<CudaPreferences>().EffectiveUseCudaONNX())
            {
                // Exclusive session only makes sense when using Cuda for ONNX.
                return false;
            }
            int? firstOrDefaultCudaDeviceId = GetCudaDeviceID(logger);
            SessionOptions gpuOptions = CreateGPUOptions(firstOrDefaultCudaDeviceId);
            // CreateGPUOptions already returns null for a missing device id; both are checked so
            // that reading .Value below cannot fail.
            if (gpuOptions == null || firstOrDefaultCudaDeviceId == null)
            {
                return false;
            }
            ExclusiveWrapperOptions options = new ExclusiveWrapperOptions(model, firstOrDefaultCudaDeviceId.Value, gpuOptions);
            sessionWrapper = CudaManagement.ExclusiveCudaUsageFactory.CreateExclusiveSessionWrapper(options);
            if (sessionWrapper?.Session == null)
            {
                logger.LogInformation("Unable to create an exclusive GPU session.");
            }
            else
            {
                logger.LogInformation("Created exclusive GPU session (id: {deviceId}).", firstOrDefaultCudaDeviceId.Value);
            }
            // If we can't create a GPU session, we create the session on the CPU in the calling method.
            return sessionWrapper?.Session != null;
        }

        /// <summary>
        /// Builds GPU options only when CUDA for ONNX is in effect, and always builds CPU options,
        /// so the session factory can choose between them. Returns an error only when no session at
        /// all could be created.
        /// </summary>
        public static OperationResult CreateInferenceSession(string model, int maxProcessingThreads, ILogger logger, out OnnxSessionWrapper sessionWrapper)
        {
            sessionWrapper = null;

            CudaPreferences preferences = AnalysisCore.Preferences.GetPreferences<CudaPreferences>();

            int? firstOrDefaultCudaDeviceId = null;
            SessionOptions gpuOptions = null;
            if (preferences.EffectiveUseCudaONNX())
            {
                firstOrDefaultCudaDeviceId = GetCudaDeviceID(logger);
                gpuOptions = CreateGPUOptions(firstOrDefaultCudaDeviceId);
            }

            SessionOptions cpuOptions = CreateCPUOptions(maxProcessingThreads);

            OnnxSessionWrapperOptions options = new OnnxSessionWrapperOptions(model, firstOrDefaultCudaDeviceId, gpuOptions, cpuOptions);
            sessionWrapper = CudaManagement.InferenceSessionFactory.CreateInferenceSessionWrapper(options);
            if (sessionWrapper?.Session == null)
            {
                return OperationResult.Error("Could not create an Inference Session.");
            }
            // The GPU log line needs both a GPU session and a known device. The fallback warning
            // appears only when CUDA is enabled in preferences but no device was found; a CPU
            // session created despite a found device produces no log line.
            if (sessionWrapper.IsGPUSession && firstOrDefaultCudaDeviceId != null)
            {
                logger.LogInformation("Using GPU (id: {deviceId}).", firstOrDefaultCudaDeviceId.Value);
            }
            else if (preferences.CudaEnabled && firstOrDefaultCudaDeviceId == null)
            {
                logger.LogWarning("Unable to create a GPU session, fall back to CPU.");
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Releases what Prepare created. It disposes the session and clears the caller's variable
        /// through ref, then deletes the extracted model file if a path was given. A null session
        /// or empty path is skipped. A failure to delete is logged, not rethrown.
        /// </summary>
        public static void Finish(string modelPath, ref OnnxSessionWrapper sessionWrapper)
        {
            if (sessionWrapper != null)
            {
                sessionWrapper.Dispose();
                sessionWrapper = null;
            }
            try
            {
                if (!string.IsNullOrEmpty(modelPath))
                {
                    File.Delete(modelPath);
                }
            }
            catch (Exception e)
            {
                ILogger logger = AnalysisCore.LoggerFactory.CreateLogger(typeof(DLBaseRunner));
                logger.LogError(AnalysisEventIds.OperationsDL_RemoveTempModelFailed, e, "Couldn't delete the temp file");
            }
        }

        /// <summary>
        /// Fills one batch slot of the tensor from the first InputShape.C channels. It reads an
        /// InputShape.X by InputShape.Y window at (x, y) and InputShape.Z layers starting at z, all
        /// mapped by the one shared intensity mapper. channels must hold at least InputShape.C
        /// entries. On cancellation it returns early and leaves the remaining channels unwritten.
        /// </summary>
        public static void ReadImageData(VoxelStorage inputStorage, ChannelIdentifierWithComponent[] channels, ModelMetaData modelInfo, IntensityMapper intensityMapper, int x, int y, int z, int t, int batch, Tensor<float> tensor, CancellationToken token)
        {
            Rectangle region = new Rectangle(x, y, modelInfo.InputShape.X, modelInfo.InputShape.Y);
            for (int i = 0; i < modelInfo.InputShape.C; i++)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                ReadImageDataCore(inputStorage, channels[i], region, modelInfo, i, z, t, batch, intensityMapper, tensor);
            }
        }
        /// <summary>
        /// Leaves two processors free, with at least one thread, and doubles the count when CUDA is
        /// not used. Example: 8 processors give 6 with CUDA and 12 without; 2 processors give 1 and
        /// 2.
        /// </summary>
        public static int GetNumberOfThreadsToUse()
        {
            if (AnalysisCore.Preferences.GetPreferences<CudaPreferences>().EffectiveUseCudaONNX())
            {
                return Math.Max(1, Memory.AvailableProcessors() - 2);
            }

            return 2 * Math.Max(1, Memory.AvailableProcessors() - 2);
        }
        /// <summary>
        /// With several outputs and several channels the name is "output - class"; with several
        /// outputs and one channel it is the output name; with a single output it is the class
        /// name. Example: ("mask", "cell", true, true) gives "mask - cell".
        /// </summary>
        internal static string GetOutputNamePattern(string outputName, string className, bool isMultiOutput, bool isMultiChannel)
        {
            if (isMultiOutput)
            {
                if (isMultiChannel)
                {
                    return outputName + " - " + className;
                }
                return outputName;
            }
            return className;
        }
        /// <summary>
        /// Consumer stage fed by ReadBlocks. It takes each input block, runs the session on it, and
        /// passes the block, now carrying result tensors, on to resultStorageCollections. A single
        /// task performs all inference. The finally block completes the result collection in every
        /// outcome, so whatever consumes results stops waiting even after an error or cancellation.
        /// </summary>
        internal static void ProcessBlocks(InferenceSession session, BlockingCollection<BatchBlockDef> readImageCollections, BlockingCollection<BatchBlockDef> resultStorageCollections, string modelInputName, ValidatedDLONNXInferenceInfo inferenceInfo, CancellationToken token)
        {
            try
            {
                const int processingThreads = 1;
                Task[] tasks = new Task[processingThreads];
                for (int j = 0; j < processingThreads; j++)
                {
                    tasks[j] = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            // Ends once the readers have completed adding and the collection is
                            // empty, or on cancellation. TryTake without a timeout returns at once
                            // when nothing is queued, so the loop checks again immediately.
                            while (!readImageCollections.IsCompleted && !token.IsCancellationRequested)
                            {
                                if (readImageCollections.TryTake(out BatchBlockDef block))
                                {
                                    List<OutputInfo> outputInfos = inferenceInfo.ONNXModelMetadata.ValidOutputs;
                                    Stopwatch processingTimeStopwatch = Stopwatch.StartNew();
                                    // Depending on the metadata's layout and 3D flags, the 5D
                                    // input is reshaped to 4D for the run and the results are
                                    // reshaped back, so the writers can use 5D accessors. Only the
                                    // metadata's valid outputs are requested, in list order, and
                                    // that order becomes the order of ResultImages.
                                    Tensor<float> input4D = TensorArrayHelper.Reshape5DTensorTo4DIfNeeded(block.InputImage, inferenceInfo.ONNXModelMetadata.IsTensorFlow, inferenceInfo.ONNXModelMetadata.Is3D);
                                    IDisposableReadOnlyCollection<DisposableNamedOnnxValue> results = session.Run([NamedOnnxValue.CreateFromTensor(modelInputName, input4D)], outputInfos.Select((o) => o.Name).ToArray());
                                    block.ResultImages = TensorArrayHelper.Reshape4DTensorTo5DIfNeeded(results, inferenceInfo.ONNXModelMetadata.IsTensorFlow, inferenceInfo.ONNXModelMetadata.Is3D);
                                    // Dropping the input tensor here lets its memory be reclaimed
                                    // while the block waits to be written.
                                    block.InputImage = null;
                                    resultStorageCollections.Add(block, token);
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (Exception)
                        {
                            // On failure, the input collection is completed so it accepts no
                            // further blocks from the readers. The exception is then rethrown and
                            // surfaces through Task.WaitAll.
                            readImageCollections.CompleteAdding();
                            throw;
                        }
                    });
                }
                Task.WaitAll(tasks.ToArray());
            }
            finally
            {
                resultStorageCollections.CompleteAdding();
            }
        }
        /// <summary>
        /// Producer stage: two tasks share the splitter's tiles and pack up to CustomNumOfBatch
        /// tiles per block into readImageCollections. Tiles are claimed through a shared
        /// Interlocked counter, so each index goes to one task only. Blocks from the two tasks may
        /// interleave and hold non-consecutive indices; TileIndex keeps each tile's identity. The
        /// finally block completes the collection so ProcessBlocks can finish.
        /// </summary>
        internal static void ReadBlocks(BlockingCollection<BatchBlockDef> readImageCollections, VoxelStorage inputStorage, ChannelIdentifierWithComponent[] channels, int t, ImageRegion? preferredRegion, FixedRegionSplitter splitter, ValidatedDLONNXInferenceInfo inferenceInfo, float minExpected, float maxExpected, CancellationToken token)
        {
            try
            {
                // Starts at -1 so that the first Interlocked.Increment yields tile 0.
                int currentSplit = -1;
                int readThreads = 2;
                Task[] tasks = new Task[readThreads];
                for (int j = 0; j < readThreads; j++)
                {
                    tasks[j] = Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            int currentSplitOps = Interlocked.Increment(ref currentSplit);
                            while (!token.IsCancellationRequested)
                            {
                                Stopwatch processingTimeStopwatch = Stopwatch.StartNew();
                                // A task stops once its claimed index is past the last tile.
                                // Because this check runs before a block is built, every block
                                // starts with at least one tile.
                                if (currentSplitOps >= splitter.SplitCount)
                                {
                                    break;
                                }
                                Tensor<float> input5D = TensorArrayHelper.Create5DTensorArray(inferenceInfo.ONNXModelMetadata.InputShape, inferenceInfo.CustomNumOfBatch, inferenceInfo.ONNXModelMetadata.IsTensorFlow);
                                List<ImageTileDef> tiles = [];
                                // Example: SplitCount 5 with a batch count of 2 spreads indices 0
                                // to 4 over the two tasks. A task whose claim reaches 5 stops its
                                // block early, so its last block may carry one tile while the
                                // tensor keeps an unused batch slot.
                                for (int i = 0; i < inferenceInfo.CustomNumOfBatch; i++)
                                {
                                    if (currentSplitOps >= splitter.SplitCount)
                                    {
                                        break;
                                    }
                                    ImageRegion split = splitter.GetSplit(currentSplitOps);
                                    // The split is grown to at least the model's input size, using
                                    // preferredRegion, and that enlarged region is what gets read.
                                    // The original split is kept as Tile for writing back.
                                    ImageRegion regionWithMinSize = split.MaintainMinimumDimensionSize(preferredRegion, inferenceInfo.ONNXModelMetadata.InputShape.X, inferenceInfo.ONNXModelMetadata.InputShape.Y, inferenceInfo.ONNXModelMetadata.InputShape.Z, false);
                                    tiles.Add(new ImageTileDef { TileIndex = currentSplitOps, Timepoint = t, Tile = split, TileWithBorder = regionWithMinSize });
                                    ReadImageData(inputStorage, channels, inferenceInfo.ONNXModelMetadata, inferenceInfo.ExtremaCache, minExpected, maxExpected, regionWithMinSize.Left, regionWithMinSize.Top, regionWithMinSize.Front, t, i, input5D, token);
                                    // The next index is claimed only after the current tile is
                                    // read, so between iterations a task always holds one claimed
                                    // but unread index.
                                    currentSplitOps = Interlocked.Increment(ref currentSplit);
                                }
                                BatchBlockDef block = new BatchBlockDef { Tiles = tiles.ToArray(), InputImage = input5D };
                                readImageCollections.Add(block, token);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    });
                }
                Task.WaitAll(tasks);
            }
            finally
            {
                readImageCollections.CompleteAdding();
            }
        }

        /// <summary>
        /// Builds a single batch from labeler requests instead of a splitter. Only the first
        /// min(CustomNumOfBatch, requests.Length) requests are read. Batch indices are filled in
        /// parallel, and each writes only its own tensor slot and tiles entry. TileIndex is not set
        /// here.
        /// </summary>
        internal static BatchBlockDef ReadBlock(LabelerRequest[] requests, ImageRegion? preferredRegion, ValidatedDLONNXInferenceInfo inferenceInfo, float minExpected, float maxExpected, CancellationToken token)
        {
            Tensor<float> input5D = TensorArrayHelper.Create5DTensorArray(inferenceInfo.ONNXModelMetadata.InputShape, inferenceInfo.CustomNumOfBatch, inferenceInfo.ONNXModelMetadata.IsTensorFlow);
            int operations = Math.Min(inferenceInfo.CustomNumOfBatch, requests.Length);
            ImageTileDef[] tiles = new ImageTileDef[operations];
            Parallel.For(0, operations, (int batch) =>
            {
                ImageRegion region = requests[batch].Block.Region;
                ImageRegion regionWithMinSize = region.MaintainMinimumDimensionSize(preferredRegion, inferenceInfo.ONNXModelMetadata.InputShape.X, inferenceInfo.ONNXModelMetadata.InputShape.Y, inferenceInfo.ONNXModelMetadata.InputShape.Z, false);
                tiles[batch] = new ImageTileDef { Timepoint = requests[batch].Block.Frame, Tile = region, TileWithBorder = regionWithMinSize };
                ReadImageData(requests[0].InputVoxelStorage, requests[0].Channels, inferenceInfo.ONNXModelMetadata, inferenceInfo.ExtremaCache, minExpected, maxExpected, regionWithMinSize.Left, regionWithMinSize.Top, regionWithMinSize.Front, requests[batch].Block.Frame, batch, input5D, token);
            });
            
            BatchBlockDef block = new BatchBlockDef { Tiles = tiles.ToArray(), InputImage = input5D };
            return block;
        }

        /// <summary>
        /// Works like the mapper overload, but builds a separate mapper per channel from that
        /// channel's cached extrema at timepoint t. Each mapper maps the cached minimum and maximum
        /// onto minExpected and maxExpected. A missing cache entry throws, so the prepare methods
        /// must have filled the cache for this timepoint first.
        /// </summary>
        internal static void ReadImageData(VoxelStorage inputStorage, ChannelIdentifierWithComponent[] channels, ModelMetaData modelInfo, ExtremaCacheHandler extremaCache, float minExpected, float maxExpected, int x, int y, int z, int t, int batch, Tensor<float> tensor, CancellationToken token)
        {
            Rectangle region = new Rectangle(x, y, modelInfo.InputShape.X, modelInfo.InputShape.Y);
            for (int i = 0; i < modelInfo.InputShape.C; i++)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                Extrema data = extremaCache.GetData(t, channels[i]);
                if (data == null)
                {
                    throw new InvalidOperationException("Extrema not available in cache.");
                }
                IntensityMapper intensityMapper = new IntensityMapper((float)data.Minimum, (float)data.Maximum, minExpected, maxExpected);
                ReadImageDataCore(inputStorage, channels[i], region, modelInfo, i, z, t, batch, intensityMapper, tensor);
            }
        }

        /// <summary>
        /// Writes one batch slot's predictions to output storage over regionToWrite, for each z
        /// layer from Front to Back. outputChannels is indexed across all outputs' channels in
        /// order, so it needs one entry per tensor channel. A null entry skips that channel but
        /// still advances the index. Example: outputs with 2 and 1 channels use indices 0 and 1,
        /// then 2.
        /// </summary>
        internal static void WriteToVoxelStorage(ImageRegion regionToWrite, ImageRegion predictionRegion, ChannelIdentifier[] outputChannels, int tOut, int batch, ValidatedDLONNXInferenceInfo inferenceInfo, IntensityMapper intensityMapper, Tensor<float>[] predictions, VoxelStorage outputStorage, PixelType inputPixelType)
        {
            Rectangle regionToWrite2D = new Rectangle(regionToWrite.Left, regionToWrite.Top, regionToWrite.Width, regionToWrite.Height);
            Rectangle predictionRegion2D = new Rectangle(predictionRegion.Left, predictionRegion.Top, predictionRegion.Width, predictionRegion.Height);
            int outputIndex = 0;

            foreach (Tensor<float> result in predictions)
            {
                Func<int, int, int, int, float> tensorAccessor = TensorArrayHelper.GetTensorDataAccessor(result, batch, inferenceInfo.ONNXModelMetadata.IsTensorFlow);
                int channels = TensorArrayHelper.GetTensorChannelCount(result, inferenceInfo.ONNXModelMetadata.IsTensorFlow);
                for (int k = 0; k < channels; k++)
                {
                    if (outputChannels[outputIndex] == null)
                    {
                        outputIndex++;
                        continue;
                    }
                    for (int z = regionToWrite.Front; z <= regionToWrite.Back; z++)
                    {
                        // Converts a storage layer to a tensor layer: with predictionRegion.Front
                        // 3, layer z 5 reads tensor layer 2.
                        int tensorZ = z - predictionRegion.Front;
                        WriteImageDataCore(outputStorage, regionToWrite2D, outputChannels[outputIndex], tOut, z, predictionRegion2D, k, tensorZ, intensityMapper, inputPixelType, tensorAccessor);
                    }
                    outputIndex++;
                }
            }
        }

        /// <summary>
        /// Writes one plane from a per-pixel accessor to storage; the read and write regions are
        /// the same, so no offset is applied.
        /// </summary>
        internal static void WriteFromTempScopeToVoxelStorage(VoxelStorage outputStorage, Rectangle region, ChannelIdentifier channelOut, int tOut, int zOut, IntensityMapper intensityMapper, int cIn, int zIn, Func<int, int, int, int, float> dataAccessor, PixelType inputPixelType)
        {
            WriteImageDataCore(outputStorage, region, channelOut, tOut, zOut, region, cIn, zIn, intensityMapper, inputPixelType, dataAccessor);
        }

        /// <summary>
        /// Accumulates one tile's predictions into a scratch image so that overlapping tiles blend.
        /// For each plane it reads the current scope values, adds the blend factor times the
        /// prediction, and writes the sum back. The bordered tile is clipped to the scope's 2D
        /// bounds, while z covers only the tile's own layers. Scope channels follow the same
        /// running outputIndex as outputChannels.
        /// </summary>
        internal static void WriteToTempDocument(FixedRegionSplitter splitter, ImageRegion preferredRegion, ImageTileDef tile, ChannelIdentifier[] outputChannels, int batch, ValidatedDLONNXInferenceInfo inferenceInfo, Tensor<float>[] predictions, IImage5D scope)
        {
            Rectangle predictionTile2D = new Rectangle(tile.TileWithBorder.Left, tile.TileWithBorder.Top, tile.TileWithBorder.Width, tile.TileWithBorder.Height);
            Rectangle bounds = Rectangle.Intersect(predictionTile2D, scope.Bounds.Bounds2D);

            int predictionTile2DSize = bounds.Width * bounds.Height;
            // Offsets map clipped scope coordinates back into tensor coordinates. Example: a
            // bordered tile starting at x -16 in a scope starting at 0 gives bounds.X 0 and
            // xOffset 16, so scope column 0 reads tensor column 16.
            int xOffset = bounds.X - predictionTile2D.X;
            int yOffset = bounds.Y - predictionTile2D.Y;

            IPixelReader2D scopeReader = PixelAccessor.Get2D(scope);
            IPixelWriter2D scopeWriter = PixelAccessor.GetWriter2D(scope);

            float[] buffer = new float[predictionTile2DSize];
            Rectangle documentBounds = scope.Bounds.Bounds2D;
            // Built from the splitter, preferred region, input shape and tile; it gives one weight
            // per tile pixel.
            TileBlender tileBlender = new TileBlender(splitter, preferredRegion, inferenceInfo.ONNXModelMetadata.InputShape, tile);
            int outputIndex = 0;
            foreach (Tensor<float> result in predictions)
            {
                Func<int, int, int, int, float> tensorAccessor = TensorArrayHelper.GetTensorDataAccessor(result, batch, inferenceInfo.ONNXModelMetadata.IsTensorFlow);
                int channels = TensorArrayHelper.GetTensorChannelCount(result, inferenceInfo.ONNXModelMetadata.IsTensorFlow);
                for (int i = 0; i < channels; i++)
                {
                    if (outputChannels[outputIndex] == null)
                    {
                        outputIndex++;
                        continue;
                    }
                    for (int z = tile.Tile.Front; z <= tile.Tile.Back; z++)
                    {
                        int tensorZ = z - tile.TileWithBorder.Front;
                        scopeReader.ReadArray(documentBounds, bounds, buffer, 0, z, outputIndex);
                        for (int y = 0; y < bounds.Height; y++)
                        {
                            int tileY = y + yOffset;
                            for (int x = 0; x < bounds.Width; x++)
                            {
                                int tileX = x + xOffset;
                                float value = tensorAccessor(i, tileX, tileY, tensorZ);
                                // Adds rather than overwrites, so a pixel covered by several tiles
                                // ends up as the weighted sum of their predictions.
                                buffer[x + (y * bounds.Width)] += tileBlender.GetBlendFactor(tileX, tileY) * value;
                            }
                        }
                        scopeWriter.Write(bounds, buffer, 0, z, outputIndex);
                    }
                    outputIndex++;
                }
            }
        }

        /// <summary>
        /// Writes one batch slot's predictions into the preview layers, using the first layer
        /// description's id as the data key. layerIndex runs across all outputs' channels. A
        /// channel is skipped, while still advancing layerIndex, when its output channel entry is
        /// null or no preview data exists for that layer.
        /// </summary>
        internal static void WriteToPreviewResult(ImageRegion regionToWrite, ImageRegion predictionRegion, ChannelIdentifier[] outputChannels, int batch, ValidatedDLONNXInferenceInfo inferenceInfo, IntensityMapper intensityMapper, Tensor<float>[] predictions, PreviewResult previewResult, bool Provide3DPreview)
        {
            string key = previewResult.LayerDescriptions.FirstOrDefault()?.Id;
            Bounds4D bounds = previewResult.Extent.CroppedBounds;
            Rectangle regionToWrite2D = new Rectangle(regionToWrite.Left, regionToWrite.Top, regionToWrite.Width, regionToWrite.Height);
            Rectangle predictionRegion2D = new Rectangle(predictionRegion.Left, predictionRegion.Top, predictionRegion.Width, predictionRegion.Height);
            int layerIndex = 0;
            foreach (Tensor<float> result in predictions)
            {
                Func<int, int, int, int, float> tensorAccessor = TensorArrayHelper.GetTensorDataAccessor(result, batch, inferenceInfo.ONNXModelMetadata.IsTensorFlow);
                int channels = TensorArrayHelper.GetTensorChannelCount(result, inferenceInfo.ONNXModelMetadata.IsTensorFlow);
                for (int i = 0; i < channels; i++)
                {
                    if (outputChannels[i] == null || !previewResult.TryGetData(layerIndex, key, out float[,,] output))
                    {
                        layerIndex++;
                        continue;
                    }
                    for (int outputZ = regionToWrite.Front; outputZ <= regionToWrite.Back; outputZ++)
                    {
                        int tensorZ = outputZ - predictionRegion.Front;
                        WritePreviewImageDataCore(bounds, output, regionToWrite2D, outputZ, predictionRegion2D, i, tensorZ, tensorAccessor, intensityMapper);
                    }
                    layerIndex++;
                }
            }
        }

        /// <summary>
        /// Copies the part of regionToWrite that lies inside the preview bounds into the preview
        /// buffer. Buffer indices are relative to X1, Y1 and Z1, and X2 and Y2 are inclusive.
        /// Example: Left 10, width 20, X1 15 and X2 24 give minX -5 and x from 5 to 14, which fills
        /// buffer columns 0 to 9.
        /// </summary>
        internal static void WritePreviewImageDataCore(Bounds4D previewBounds, float[,,] previewBuffer, Rectangle regionToWrite, int zOut, Rectangle regionToRead, int cIn, int zIn, Func<int, int, int, int, float> dataAccessor, IntensityMapper intensityMapper)
        {
            int minX = regionToWrite.Left - previewBounds.X1;
            int minY = regionToWrite.Top - previewBounds.Y1;
            int finalProcessedZ = zOut - previewBounds.Z1;

            int overlapMinX = Math.Max(0, minX * -1);
            int overlapMinY = Math.Max(0, minY * -1);
            int overlapMaxX = Math.Min(regionToWrite.Right - regionToWrite.Left, previewBounds.X2 - regionToWrite.Left + 1);// +1 bc Right overlaps by 1px
            int overlapMaxY = Math.Min(regionToWrite.Bottom - regionToWrite.Top, previewBounds.Y2 - regionToWrite.Top + 1);// +1 bc Bottom overlaps by 1px
            // Shift from the write position to the read position in the tensor; the loop variables
            // stay relative to regionToWrite.
            int xOutputDif = regionToWrite.Left - regionToRead.Left;
            int yOutputDif = regionToWrite.Top - regionToRead.Top;

            for (int y = overlapMinY; y < overlapMaxY; y++)
            {
                int yToRead = y + yOutputDif;
                for (int x = overlapMinX; x < overlapMaxX; x++)
                {
                    int xToRead = x + xOutputDif;
                    previewBuffer[x + minX, y + minY, finalProcessedZ] = intensityMapper.Map(dataAccessor(cIn, xToRead, yToRead, zIn));
                }
            };
        }
        /// <summary>
        /// Looks up a CUDA device matching the preferred device UUID and the compute capabilities
        /// ONNX requires; a null result means no device is used.
        /// </summary>
        private static int? GetCudaDeviceID(ILogger logger)
        {
            ILogger cudaSupportLogger = AnalysisCore.LoggerFactory.CreateLogger(typeof(CudaSupport));
            int? firstOrDefaultCudaDeviceId = CudaSupport.GetFirstOrDefaultCudaDeviceId(AnalysisCore.Preferences.GetPreferences<CudaPreferences>().CudaDeviceUuid, CudaSupport.RequiredONNXComputeCapabilities, cudaSupportLogger);
            return firstOrDefaultCudaDeviceId;
        }
        /// <summary>
        /// Chooses the element type of the written plane from the input pixel type. Mapped floats
        /// are cast, so integer types drop the fraction (3.7 becomes 3). Pixel types not listed
        /// here write nothing.
        /// </summary>
        private static void WriteImageDataCore(VoxelStorage outputStorage, Rectangle regionToWrite, ChannelIdentifier outputChannel, int tOut, int zOut, Rectangle regionToRead, int cIn, int zIn, IntensityMapper intensityMapper, PixelType inputPixelType, Func<int, int, int, int, float> dataAccessor)
        {
            switch (inputPixelType)
            {
                case PixelType.UInt8:
                    Converter<float, byte> converter1 = x => (byte)x;
                    WriteImageDataCore(outputStorage, regionToWrite, outputChannel, tOut, zOut, regionToRead, cIn, zIn, intensityMapper, dataAccessor, converter1);
                    break;

                case PixelType.UInt16:
                    Converter<float, ushort> converter2 = x => (ushort)x;
                    WriteImageDataCore(outputStorage, regionToWrite, outputChannel, tOut, zOut, regionToRead, cIn, zIn, intensityMapper, dataAccessor, converter2);
                    break;

                case PixelType.UInt32:
                    Converter<float, uint> converter3 = x => (uint)x;
                    WriteImageDataCore(outputStorage, regionToWrite, outputChannel, tOut, zOut, regionToRead, cIn, zIn, intensityMapper, dataAccessor, converter3);
                    break;

                case PixelType.Float32:
                    Converter<float, float> converter4 = x => x;
                    WriteImageDataCore(outputStorage, regionToWrite, outputChannel, tOut, zOut, regionToRead, cIn, zIn, intensityMapper, dataAccessor, converter4);
                    break;
            }
        }
        /// <summary>
        /// Fills a buffer the size of regionToWrite, reading the tensor at each pixel's position
        /// shifted by the offset between the two regions. It then writes the buffer as one plane at
        /// layer zOut.
        /// </summary>
        private static void WriteImageDataCore<T>(VoxelStorage outputStorage, Rectangle regionToWrite, ChannelIdentifier outputChannel, int tOut, int zOut, Rectangle regionToRead, int cIn, int zIn, IntensityMapper intensityMapper, Func<int, int, int, int, float> dataAccessor, Converter<float, T> converter) where T : struct
        {
            T[] buffer = new T[regionToWrite.Width * regionToWrite.Height];
            int xOutputDif = regionToWrite.Left - regionToRead.Left;
            int yOutputDif = regionToWrite.Top - regionToRead.Top;
            for (int y = 0; y < regionToWrite.Height; y++)
            {
                int yToRead = y + yOutputDif;
                for (int x = 0; x < regionToWrite.Width; x++)
                {
                    int xToRead = x + xOutputDif;
                    buffer[x + (y * regionToWrite.Width)] = converter(intensityMapper.Map(dataAccessor(cIn, xToRead, yToRead, zIn)));
                }
            }
            outputStorage.WriteChannelData(buffer, 0, regionToWrite, tOut, zOut, outputChannel);
        }
        /// <summary>
        /// Reads InputShape.Z consecutive layers, starting at z, from one channel component. It
        /// maps each value and writes it into one channel and batch slot of the tensor. The plane
        /// buffer is reused for every layer. Pixel indexing uses InputShape.X as the row width,
        /// which matches region because both ReadImageData overloads build it from InputShape.X and
        /// InputShape.Y.
        /// </summary>
        private static void ReadImageDataCore(VoxelStorage inputStorage, ChannelIdentifierWithComponent inputChannel, Rectangle region, ModelMetaData modelInfo, int outputChannelIndex, int z, int t, int batchInd, IntensityMapper intensityMapper, Tensor<float> output)
        {
            int size = region.Width * region.Height;
            IPixelTypeInformation pixelTypeInformation = inputChannel.Channel.PixelType.Info();
            // For compound pixel types only the requested component is read; other types use
            // component 0.
            int componentIndex = pixelTypeInformation is ICompoundPixelTypeInformation compoundPixelTypeInformation ? compoundPixelTypeInformation.GetComponentIndex(inputChannel.Component) : 0;
            Array buffer = pixelTypeInformation.CreateArray(size);
            using (IManagedPixelDataAccessor accessor = ManagedPixelDataAccessor.CreateAccessor(inputChannel.Channel.PixelType, PixelDataAccess.Component, componentIndex))
            {
                accessor.Init(buffer);
                for (int zInput = 0; zInput < modelInfo.InputShape.Z; zInput++)
                {
                    int inputLayerIndex = zInput + z;
                    inputStorage.ReadChannel(region, buffer, 0, t, inputLayerIndex, inputChannel.Channel);
                    Action<int, int, float> tensorWriter = TensorArrayHelper.GetTensorDataWriter(output, outputChannelIndex, zInput, batchInd, modelInfo.IsTensorFlow);
                    for (int y = 0; y < modelInfo.InputShape.Y; y++)
                    {
                        for (int x = 0; x < modelInfo.InputShape.X; x++)
                        {
                            float value = intensityMapper.Map((float)accessor.GetValue((x + (y * modelInfo.InputShape.X))));
                            tensorWriter(x, y, value);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// CPU sessions get the CPU provider and at least one intra-op thread.
        /// </summary>
        private static SessionOptions CreateCPUOptions(int maxProcessingThreads)
        {
            SessionOptions options = new SessionOptions();
            options.AppendExecutionProvider_CPU();
            return SetSessionSettings(options, Math.Max(1, maxProcessingThreads), false);
        }

        /// <summary>
        /// Returns null when no device id is known. With the legacy preference, the CUDA provider
        /// is appended by device id alone. Otherwise, provider options set the device and the cuDNN
        /// convolution search mode. GPU sessions are configured with one thread.
        /// </summary>
        internal static SessionOptions CreateGPUOptions(int? cudaDeviceId)
        {
            if (cudaDeviceId == null)
            {
                return null;
            }
            SessionOptions options = new SessionOptions();
            if (DLPreferences.ONNXGpuSettingsLegacy)
            {
                // For backwards compatibility, this setting can be enabled in Settings UI explicitly.
                options.AppendExecutionProvider_CUDA(cudaDeviceId.Value);
            }
            else
            {
                // https://onnxruntime.ai/docs/execution-providers/CUDA-ExecutionProvider.html#configuration-options
                OrtCUDAProviderOptions ortCUDAProviderOptions = new OrtCUDAProviderOptions();
                Dictionary<string, string> providerOptionsDict = new Dictionary<string, string>();
                // By default, the OrtCUDAProviderOptions.DefaultCudnnConvAlgoSearch is set as exhaustive, the algo search with heuristic will be used
                providerOptionsDict["cudnn_conv_algo_search"] = "DEFAULT";
                providerOptionsDict["device_id"] = cudaDeviceId.Value.ToString();
                ortCUDAProviderOptions.UpdateOptions(providerOptionsDict);
                options.AppendExecutionProvider_CUDA(ortCUDAProviderOptions);
            }
            return SetSessionSettings(options, 1, true);
        }
        /// <summary>
        /// Applies a profile chosen by BehaviorSettings.InferenceSessionSettings. "4.3" sets
        /// sequential mode and the thread count for CPU sessions only, leaving GPU options as
        /// given. "4.4" applies parallel execution, extended graph optimisation and memory patterns
        /// to both session types. Any other value falls through to the profile below.
        /// </summary>
        private static SessionOptions SetSessionSettings(SessionOptions options, int maxProcessingThreads, bool isGPUSession)
        {
            switch (BehaviorSettings.InferenceSessionSettings)
            {
                case "4.3":
                    if (!isGPUSession)
                    {
                        options.ExecutionMode = ExecutionMode.ORT_SEQUENTIAL;
                        options.IntraOpNumThreads = maxProcessingThreads;
                    }
                    return options;
                case "4.4":
                    options.ExecutionMode = ExecutionMode.ORT_PARALLEL;
                    options.IntraOpNumThreads = maxProcessingThreads;
                    options.GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_EXTENDED;
                    options.EnableMemoryPattern = true;                    
                    return options;
            }
            // Implementation for Initialization of Inference Sessions to 4.5
            // https://onnxruntime.ai/docs/performance/tune-performance/threading.html
            // https://onnxruntime.ai/docs/performance/model-optimizations/graph-optimizations.html
            // https://onnxruntime.ai/docs/performance/tune-performance/memory.html#memory-pattern-optimization
            options.ExecutionMode = ExecutionMode.ORT_SEQUENTIAL;
            // Sequential execution unless the parallel-execution preference is set.
            if (DLPreferences.ONNXParallelExecutionMode)
            {
                options.ExecutionMode = ExecutionMode.ORT_PARALLEL;
            }
            // One inter-op thread, intra-op threads from the caller with at least one, full graph
            // optimisation and memory pattern reuse.
            options.InterOpNumThreads = 1;
            options.IntraOpNumThreads = Math.Max(1, maxProcessingThreads);
            options.GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL;
            options.EnableMemoryPattern = true;

            return options;
        }
        /// <summary>
        /// Runs the extrema evaluator once per channel, with progress counted in channel units.
        /// With AggregateOverTimepoints set, each request spans the whole storage extent and its
        /// result is stored per channel. Otherwise the request covers the given timepoint and the
        /// result is stored under it. A missing evaluator result is passed to the cache as null.
        /// </summary>
        private static void CalculateChannelsExtrema(VoxelStorage storage, int timepoint, ChannelIdentifierWithComponent[] channels, ProcessingFlags processingFlags, ExtremaCacheHandler cache, IProgressMonitor monitor)
        {
            monitor.BeginTask("Calculating Extrema", channels.Length);
            if (cache.AggregateOverTimepoints)
            {
                foreach (ChannelIdentifierWithComponent channel in channels)
                {
                    EvaluationRequest request = new EvaluationRequest(storage, channel.Channel, storage.Extent, processingFlags)
                    {
                        EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
                        Settings = [ProcessingSettings.Empty],
                        Component = channel.Component
                    };
                    cache.SetData(channel, ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor)?.FirstOrDefault());
                }
            }
            else
            {
                foreach (ChannelIdentifierWithComponent channel in channels)
                {
                    EvaluationRequest request = new EvaluationRequest(storage, channel.Channel, timepoint)
                    {
                        EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID,
                        Settings = [ProcessingSettings.Empty],
                        Component = channel.Component
                    };
                    cache.SetData(timepoint, channel, ImageEvaluatorUtil.Evaluate<Extrema>(request, monitor)?.FirstOrDefault());
                }
            }
        }
    }
}
