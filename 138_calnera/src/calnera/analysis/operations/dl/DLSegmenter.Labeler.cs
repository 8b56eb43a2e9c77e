/*
 * Runs an ONNX segmentation model over tiles of voxel data and turns the per-pixel class scores
 * into one byte label image per model output. Prepare builds the ONNX session through DLBaseRunner
 * and may compute global normalization, and PrepareFrame does the per-frame preparation. Run or
 * RunBatch then reads the tiles, runs the session once for the whole batch and labels each batch
 * entry in parallel. The label buffers are attached to each request as AdditionalLabelInformation
 * and released by FreeAdditionalLabelInformation. Finish releases the session, and RunBatch fails
 * until Prepare has created one.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
// using calnera.analysis.segmentation.instaSeg;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.operations;
// using calnera.AnalysisClient;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
// using calnera.processing.operations;
using calnera.processing.settings;
// using calnera.processing.settings.values;
// using calnera.StrataVis;
// using calnera.Units;
using Microsoft.Extensions.Logging;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
// using SpectraVis.Feature;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO.Abstractions;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace calnera.analysis.operations.dl
{
    /// <summary>
    /// A Labeler that keeps the ONNX session and its path in fields, so the same instance must be
    /// used from Prepare through RunBatch to Finish.
    /// </summary>
    public class DLSegmentationLabeler : Labeler
    {
        #region Fields

        /// <summary>
        /// When true, ReadBlock gets a null crop region; when false, reads are limited to the
        /// usable data bounds of the first request's channels.
        /// </summary>
        public bool UseOutsideBorder      = false;

        /// <summary>
        /// Set as an out value by DLBaseRunner.Prepare and handed back to DLBaseRunner.Finish.
        /// </summary>
        private string m_pathToOnnx;

        /// <summary>
        /// Copied from the session wrapper once a session exists, and exposed through IsGPUSession.
        /// </summary>
        private bool m_isGPUSession;

        /// <summary>
        /// Stays null until Prepare succeeds; Finish passes it by ref so DLBaseRunner can replace
        /// or clear it.
        /// </summary>
        private OnnxSessionWrapper? m_sessionWrapper;

        private ILogger? m_logger;

        private ModelMetaData? m_modelInfo;

        private double m_pixelSizeX, m_pixelSizeY, m_pixelSizeZ;
        #endregion

        #region Properties

        public DLSegmentationSettings? Settings { get; set; }

        public ValidatedDLONNXInferenceInfo? InferenceInfo { get; set; }

        public bool IsGPUSession => m_isGPUSession;

        /// <summary>
        /// Holds one array of tags per model output, matched by index. Label throws unless the
        /// count equals the number of valid outputs. A null entry produces label 0, and LabelCount
        /// is the total length of all inner arrays.
        /// </summary>
        public ObjectTagIdentifier[][] Classes { get; set; } = Array.Empty<ObjectTagIdentifier[]>();

        #endregion
        #region Ctor
        public DLSegmentationLabeler()
        {
        }
        #endregion

        #region Helper
        /// <summary>
        /// Only step 4 reports work (2 units); Prepare, PrepareFrame, Run and any other step report
        /// 0.
        /// </summary>
        public override double RequiredWorkAmount(Extent extent, int step)
        {
            return step switch
            {
                1 //Prepare
                or 2 //PrepareFrame
                or 0 //Run
                => 0,
                4 => 2,
                _ => 0,
            };
        }

        /// <summary>
        /// Disposes the buffers created by Label, then sets the list to null so a second call on
        /// the same object finds nothing to dispose.
        /// </summary>
        public override void FreeAdditionalLabelInformation(object additionalLabelInformation)
        {
            if (additionalLabelInformation is MultiClassLabelInformation multiClassInfo)
            {
                if (multiClassInfo.OutputBuffers != null)
                {
                    foreach (var buffer in multiClassInfo.OutputBuffers)
                    {
                        buffer.Dispose();
                    }
                }

                multiClassInfo.OutputBuffers = null;
            }
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Check inputs, load meta data from ONNX file, create ONNX session, calculate global min/max if needed.
        /// </summary>
        public override OperationResult Prepare(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            if (Settings == null || InferenceInfo == null)
            {
                return OperationResult.Error("Settings or InferenceInfo is not set.");
            }
            // Two units of progress are announced here for the preparation that follows.
            monitor.BeginTask(2);

            m_logger = AnalysisCore.LoggerFactory.CreateLogger<DLSegmentationOperation>();

            // The session is created even if res already carries an error, so the session check
            // below runs regardless of res.
            var res = DLBaseRunner.Prepare(Settings, InferenceInfo, GetAvailableNumberOfThreads(), m_logger, out m_pathToOnnx, out m_sessionWrapper);

            if (m_sessionWrapper?.Session == null)
            {
                return OperationResult.Error("Failed to create ONNX Runtime session.");
            }

            m_isGPUSession = m_sessionWrapper!.IsGPUSession;

            // For every mode except DataRangeTimePoint, normalization is computed once here with
            // frame -1, in addition to the per-frame call in PrepareFrame.
            if (Settings.Normalization != DLNormalizationMode.DataRangeTimePoint)
            {
                res += DLBaseRunner.PrepareGlobalNormalization(storage, -1, channels, Settings, InferenceInfo, processingFlags, monitor);
            }

            
            // Errors from setup, global normalization and the base preparation are combined into
            // one result.
            return res + base.Prepare(storage, extent, channels, processingFlags, monitor);
        }

        public override OperationResult PrepareFrame(VoxelStorage storage, Extent extent, ChannelIdentifierWithComponent[] channels, int frame, ProcessingFlags processingFlags, IProgressMonitor monitor)
        {
            if (Settings == null || InferenceInfo == null)
            {
                return OperationResult.Error("Settings or InferenceInfo is not set.");
            }

            // Its result is dropped, as the note below explains.
            DLBaseRunner.PrepareFrame(storage, frame, channels, Settings, InferenceInfo, processingFlags, monitor);

            // Note, will be overwritten in the base.PrepareFrame(), so do not pass diretcly
            return base.PrepareFrame(storage, extent, channels, frame, processingFlags, monitor);
        }

        public override OperationResult Run(LabelerRequest request, IProgressMonitor monitor)
        {
            // A single request is run as a batch of one, cancelled through the monitor's token.
            return RunBatch(new[] { request }, monitor.Token);
        }

        public OperationResult RunBatch(LabelerRequest[] batchRequest, CancellationToken token)
        {
            if (Settings == null || InferenceInfo == null || m_sessionWrapper?.Session == null)
            {
                return OperationResult.Error("Settings or InferenceInfo is not set.");
            }

            var timer = System.Diagnostics.Stopwatch.StartNew();

            // With CustomizeSettings, the range comes from Settings; otherwise it comes from model
            // metadata, defaulting to 0 and 1 when the metadata leaves it unset.
            var expectedInputMin = Settings.CustomizeSettings ? Settings.MinValue : InferenceInfo.ONNXModelMetadata.ExpectedMinRange ?? 0.0f;
            var expectedInputMax = Settings.CustomizeSettings ? Settings.MaxValue : InferenceInfo.ONNXModelMetadata.ExpectedMaxRange ?? 1.0f;

            // The null check runs over all requests before IsClosed is read, so a null storage
            // never reaches the IsClosed test.
            if (batchRequest.Any(item => item.InputVoxelStorage == null) || batchRequest.Any(item => item.InputVoxelStorage.IsClosed))
            {
                return OperationResult.Error("Missing voxel storage");
            }

            if (batchRequest.Any(item => item.Channels == null))
            {
                return OperationResult.Error("Missing channels");
            }

            // Falls back to the session's first declared input when the metadata names none.
            var inputName = InferenceInfo.ONNXModelMetadata.InputName ?? m_sessionWrapper.Session.InputMetadata.Keys.First();

            var sourceRegion = batchRequest[0].InputVoxelStorage.Extent.CroppedBounds;
            
            // The crop region comes from the first request only and is applied to every tile in
            // the batch.
            var cropRoi = UseOutsideBorder
                ? (ImageRegion?)null
                : batchRequest[0].InputVoxelStorage.GetUsableDataBoundsForChannels(batchRequest[0].Channels).ToImageRegion();

                // step 1: read input data
                try
                {
                    var block = DLBaseRunner.ReadBlock(batchRequest, cropRoi, InferenceInfo, expectedInputMin, expectedInputMax, token);

                // Exactly one tile per request is required, because Label indexes Tiles by batch
                // position.
                if (block.Tiles == null || block.Tiles.Length != batchRequest.Length)
                {
                    return OperationResult.Error("Failed to read input data for all batches.");
                }

                var outputToProcess = InferenceInfo.ONNXModelMetadata.ValidOutputs;

                // step 2: run inference

                var inputTensor = TensorArrayHelper.Reshape5DTensorTo4DIfNeeded(block.InputImage, InferenceInfo.ONNXModelMetadata.IsTensorFlow, InferenceInfo.ONNXModelMetadata.Is3D);
                // One inference call covers the whole batch. Outputs are requested by name in
                // ValidOutputs order, and the same index ind is later used for predictions,
                // outputToProcess and Classes.
                var inferenceOutput = m_sessionWrapper.Session.Run(
                    new[] { NamedOnnxValue.CreateFromTensor(inputName, inputTensor) },
                    outputToProcess.Select(o => o.Name).ToArray());
                // step 3: label data

                try
                {
                    // The reshape to 5D is applied only where the model's layout (TensorFlow flag,
                    // 3D flag) calls for it.
                    block.ResultImages = TensorArrayHelper.Reshape4DTensorTo5DIfNeeded(inferenceOutput, InferenceInfo.ONNXModelMetadata.IsTensorFlow, InferenceInfo.ONNXModelMetadata.Is3D);
                    // The input tensor is dropped before labeling so its memory can be reclaimed
                    // while the output buffers are allocated.
                    block.InputImage = null; // not needed anymore, free memory

                    // Each parallel iteration writes only its own request, and Label itself runs a
                    // nested Parallel.For over x.
                    Parallel.For(0, batchRequest.Length, batch =>
                    {
                        batchRequest[batch].AdditionalLabelInformation = Label(block.Tiles[batch], block.ResultImages, batch, outputToProcess, token);
                        batchRequest[batch].LabelCount = Classes.Sum(el => el.Length);
                    });
                }
                finally
                {
                    // The outputs are disposed only after Parallel.For returns, when every Label
                    // call has finished copying results into its own byte buffers.
                    inferenceOutput?.Dispose();
                }
            }
            catch (Exception ex)
            {
                m_logger?.LogError(AnalysisEventIds.OperationsDL_SegmentationLabelerFailed, ex, "DLImageSegmenter failed.");
                // GPU memory exhaustion is recognised only by the exception message text, and only
                // when the session runs on the GPU.
                if (ex.Message.Contains("Failed to allocate memory for requested buffer") && m_sessionWrapper.IsGPUSession)
                {
                    return OperationResult.Error("Not enough GPU memory. Disable GPU acceleration (see “Preferences > Analysis > Machine Learning”).");
                }
                return OperationResult.Error("Unexpected error. See the error log for more info.", ex);

            }

            // A cancelled run can leave some requests with null AdditionalLabelInformation,
            // because Label returns null once cancellation is seen.
            if (token.IsCancellationRequested)
            {
                return OperationResult.Canceled();
            }

            return OperationResult.Ok();
        }

        #endregion

        /// <summary>
        /// For one batch entry, converts each model output into a UInt8 label volume the size of
        /// the tile without its border. It reads scores from the bordered tile at the matching
        /// offset.
        /// </summary>
        private unsafe MultiClassLabelInformation? Label(ImageTileDef resultTileDef, Tensor<float>[] predictions, int batch, List<OutputInfo> outputToProcess, CancellationToken token)
        {
            if (m_sessionWrapper?.Session == null || InferenceInfo == null || Settings == null || resultTileDef == null)
            {
                return null;
            }

            // This exception reaches the catch in RunBatch and is reported there as an unexpected
            // error.
            if (outputToProcess.Count != Classes.Length)
            {
                throw new Exception("The number of model outputs to process does not match the number of class definitions");
            }

            var outputBuffers = new ImageBuffer[outputToProcess.Count];

            var labelRegion = resultTileDef.Tile;
            var sourceRegion = resultTileDef.TileWithBorder;


            Point labelOffset = new()
            {
                X = labelRegion.Left - sourceRegion.Left,
                Y = labelRegion.Top - sourceRegion.Top,
                Z = labelRegion.Front - sourceRegion.Front,
            };

            var inputName = InferenceInfo.ONNXModelMetadata.InputName ?? m_sessionWrapper.Session.InputMetadata.Keys.First();

            if (token.IsCancellationRequested)
            {
                return null;
            }

            // With the token in the options, cancellation makes Parallel.For throw
            // OperationCanceledException, which is caught below.
            var settings = new ParallelOptions
            {
                MaxDegreeOfParallelism = GetAvailableNumberOfThreads(),
                CancellationToken = token
            };

            try
            {
                for (int ind = 0; ind < outputToProcess.Count; ind++)
                {
                    // Maps output channel to label: channel i gives i+1, or 0 when its class entry
                    // is null. For example, {A, null, B} becomes {1, 0, 3}.
                    byte[] channelToLabelMap = Classes[ind].Select((v, i) => v == null ? (byte)0 : (byte)(i+1)).ToArray();
                    bool isSingleChannelOutput = outputToProcess[ind].ChannelCount == 1;
                   
                    // In Auto mode a single-channel output is thresholded at 0.5: a score of 0.7
                    // gives channelToLabelMap[0], while 0.3 gives 0. Multi-channel outputs always
                    // take the best channel. BestClassAboveThreshold uses
                    // Settings.LabelingThreshold instead of 0.5.
                    Func<float, int, byte> GetLabel = Settings.LabelingMethod switch
                    {
                        SemanticThresholdMethod.Auto => (float maxProbability, int maxC) => 
                        {
                            if (isSingleChannelOutput)
                            {
                                return maxProbability >= 0.5 ? channelToLabelMap[maxC] : (byte)0;
                            }
                            else
                            {
                                return channelToLabelMap[maxC];
                            }
                        }
                        ,
                        SemanticThresholdMethod.BestClassAboveThreshold => (float maxProbability, int maxC) => maxProbability >= Settings.LabelingThreshold ? channelToLabelMap[maxC] : (byte)0,
                        SemanticThresholdMethod.BestClass => (float maxProbability, int maxC) => channelToLabelMap[maxC],
                        _ => throw new InvalidOperationException($"Unsupported labeling method: {Settings.LabelingMethod}")
                    };

                    // One channel of UInt8 with the tile's size, not the bordered size, so border
                    // pixels get no label.
                    var single = ImageBuffer.CreateNative(PixelType.UInt8, labelRegion.Width, labelRegion.Height, labelRegion.Depth, 1);

                    single.Allocate();

                    // The buffer is written through a raw pointer with x varying fastest, then y,
                    // then z.
                    byte* labels = (byte*)single.DataPtr.ToPointer();
                    var channelLabels = outputToProcess[ind];

                    {
                        // now label the data
                        var tensorData = predictions[ind];
                        // The accessor reads scores for this batch entry at (channel, x, y, z) in
                        // the coordinates of the bordered tile.
                        var dataAccessor = TensorArrayHelper.GetTensorDataAccessor(tensorData, batch, InferenceInfo.ONNXModelMetadata.IsTensorFlow);

                        // Each iteration owns one x column, so parallel writes into labels never
                        // overlap.
                        Parallel.For(0, labelRegion.Width, settings, xi =>
                        {
                            // Shifts into bordered-tile coordinates. For example, with Tile.Left
                            // 40 and TileWithBorder.Left 32, xi 0 reads x 8.
                            int globalX = xi + labelRegion.Left - sourceRegion.Left;
                            for (int zi = 0, globalZ = labelRegion.Front - sourceRegion.Front; zi < labelRegion.Depth; zi++, globalZ++)
                            {
                                for (int yi = 0, globalY = labelRegion.Top - sourceRegion.Top; yi < labelRegion.Height; yi++, globalY++)
                                {
                                    // Starting at negative infinity means channel 0 always sets
                                    // the first maximum. The strict comparison keeps the lower
                                    // channel on ties.
                                    float maxProbability = float.NegativeInfinity;
                                    var maxC = 0;
                                    for (int ch = 0; ch < channelLabels.ChannelCount; ch++)
                                    {
                                        float probability = dataAccessor(ch, globalX, globalY, globalZ);
                                        if (probability > maxProbability)
                                        {
                                            maxProbability = probability;
                                            maxC = ch;
                                        }
                                    }

                                    
                                   
                                    // For a tile 4 wide and 3 high, the pixel (1, 2, 1) lands at 1
                                    // + 2·4 + 1·12 = 21.
                                    labels [xi + (yi * labelRegion.Width) + (zi * labelRegion.Width * labelRegion.Height)] =GetLabel(maxProbability, maxC);
                                }
                            }
                        });
                    }

                    outputBuffers[ind] = single;
                }
            }
            catch (OperationCanceledException)
            {
                // handled below
            }

            if (token.IsCancellationRequested)
            {
                return null;
            }

            // SourceRegion is the unbordered tile, matching the buffer dimensions.
            return new MultiClassLabelInformation
            {
                OutputBuffers = outputBuffers,
                SourceRegion = labelRegion
            };

        }

        /// <summary>
        /// The session is released before the base Finish runs.
        /// </summary>
        public override void Finish(ChannelIdentifierWithComponent[] channels)
        {
            DLBaseRunner.Finish(m_pathToOnnx, ref m_sessionWrapper);
            
            base.Finish(channels);
        }
    }
}
