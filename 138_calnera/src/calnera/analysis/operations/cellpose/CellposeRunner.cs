/*
 * Turns one block of a multichannel volume into segmented 3D objects with an ONNX Cellpose model,
 * in three stages that are called in order on the same CellposeBlock. ReadBlock fills InputImage
 * with a normalized two-channel tensor. ProcessBlock runs tiled inference and copies the flow
 * output, optionally smoothed, into a device image. PostprocessBlock turns that image into label
 * masks and connected-component objects. Each stage releases what the previous one produced, and
 * all stages report fixed work units to one shared progress monitor.
 */
using Microsoft.Extensions.Logging;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
// using calnera.analysis.algorithms;
using calnera.analysis.core;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.operations.cellpose;
using calnera.analysis.operations.dl;
using AnalysisOperations.DL.Cellpose;
using calnera.analysis.segmentation;
using calnera.analysis.segmentation.creators;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore.regionmask;
using ProducerConsumer;
using Image = calnera.ipl.Image;
using PixelType = calnera.ipl.PixelType;

namespace calnera.analysis.operations.cellpose
{
    /// <summary>
    /// Holds the model session, device, settings and shared monitor for a run; every per-block
    /// value lives on the CellposeBlock passed through the stages, not in fields.
    /// </summary>
    public class CellposeRunner
    {
        /// <summary>
        /// Progress weights per block, adding to 1 + 10 + 2 + 5 + 2 = 20 units. The inference share
        /// is reported by InferBatch in steps, so it only approximates InferenceWorkUnit per
        /// InferCore call, and InferCore runs three times in 3D mode. These are mutable statics
        /// shared by every runner.
        /// </summary>
        internal static int ReadingWorkUnit = 1;
        internal static int InferenceWorkUnit = 10;
        internal static int SmoothingWorkUnit = 2;
        internal static int CreateMaskWorkUnit = 5;
        internal static int ConnectedComponentExtractionWorkUnit = 2;
        private readonly InferenceSession m_session;
        private readonly Device m_iplDevice;
        private readonly ValidatedCellposeInferenceInfo m_inferenceInfo;
        private readonly CellposeSettings m_settings;
        private readonly SegmentationInput m_input;
        private readonly ObjectCreator m_creator;
        /// <summary>
        /// Shared by all stages and blocks; it receives Worked units, and its IsCanceled flag and
        /// Token stop reading, transposing and batch inference.
        /// </summary>
        private readonly ParallelProgressMonitor m_monitor;
        private readonly Microsoft.Extensions.Logging.ILogger m_logger;

        /// <summary>
        /// Tile overlap as a fraction of the model tile width, used in InferCore. The optimized
        /// value rounds up and the legacy one truncates: for a 224-wide tile that gives 23 versus
        /// 44 pixels.
        /// </summary>
        internal const float OverlapFraction = 0.1f;
        internal const float LegacyOverlapFraction = 0.2f;

        /// <summary>
        /// Only stores its dependencies; nothing here disposes the session or the device.
        /// </summary>
        public CellposeRunner(InferenceSession session, Device iplDevice,
            SegmentationInput input, CellposeSettings settings, ValidatedCellposeInferenceInfo inferenceInfo,
            ObjectCreator objectCreator, Microsoft.Extensions.Logging.ILogger logger, ParallelProgressMonitor parallelMonitor)
        {
            m_iplDevice = iplDevice;
            m_session = session;
            m_settings = settings;
            m_inferenceInfo = inferenceInfo;
            m_input = input;
            m_creator = objectCreator;
            m_monitor = parallelMonitor;
            m_logger = logger;
        }

        /// <summary>
        /// Reads the block's bordered region for its frame and resets the object list, so a block
        /// that later finds no labels still ends with an empty list. If the monitor is canceled
        /// during the read, InputImage becomes null.
        /// </summary>
        public CellposeBlock ReadBlock(CellposeBlock block)
        {
            Stopwatch watch = Stopwatch.StartNew();

            block.SegmentationBlock.Objects = new List<RegionMask3D>();
            block.InputImage = ReadSourceImage(block.RegionWithBorder, block.Frame);

            watch.Stop();
            m_logger.Debug($"Cellpose: Read block in {watch.ElapsedMilliseconds} ms");
            m_monitor.Worked(ReadingWorkUnit);
            return block;
        }

        /// <summary>
        /// Runs inference on InputImage and copies each channel of the [channel, z, y, x] result
        /// into one channel of a device image, optionally Gaussian-smoothed per channel. The image
        /// has three channels in 2D mode and four in 3D mode, matching InferFlow. On success it is
        /// stored in ProbabilityImage until PostprocessBlock disposes it; on failure it is disposed
        /// here and the exception propagates.
        /// </summary>
        public unsafe CellposeBlock ProcessBlock(CellposeBlock block, ProducerConsumerState state)
        {
            // A null input means ReadBlock was canceled, so the block passes through unchanged.
            if (block.InputImage == null)
            {
                return block;
            }

            Stopwatch watch = Stopwatch.StartNew();
            DenseTensor<float> probabilities = InferFlow(block.InputImage, m_inferenceInfo.Perform3D);

            long inferenceTime = watch.ElapsedMilliseconds;
            m_logger.Debug($"Cellpose: Infer block in {inferenceTime} ms");

            // Tensor dimensions run [channel, z, y, x], so they are passed in reverse as width,
            // height, depth and channel count.
            Image probabilityImage = new Image(
                m_iplDevice,
                PixelType.Float,
                probabilities.Dimensions[3],
                probabilities.Dimensions[2],
                probabilities.Dimensions[1],
                probabilities.Dimensions[0],
                false);

            try
            {
                double sigma = m_settings.SmoothNetworkOutputSigma;
                // Smoothing is skipped when disabled or when sigma is zero or negative; the else
                // branch then copies the channels unchanged.
                if (m_settings.SmoothNetworkOutput && sigma > 0)
                {
                    using Image outChannel = new Image(m_iplDevice, PixelType.Float, probabilityImage.Width, probabilityImage.Height, probabilityImage.Depth, 1, false);
                    using Image smoothed = new Image(m_iplDevice, PixelType.Float, probabilityImage.Width, probabilityImage.Height, probabilityImage.Depth, 1, false);
                    using Buffer<float> tempArray = new Buffer<float>(m_iplDevice, outChannel.Size, true);

                    // For each channel, the data is copied into the single-channel scratch image,
                    // blurred on the device into smoothed, and then moved through the mapped host
                    // buffer into channel c of the result. All three scratch objects are reused
                    // across channels and released when the branch ends.
                    for (int c = 0; c < probabilities.Dimensions[0]; ++c)
                    {
                        // Strides[0] is the element count of one channel, so this slice covers
                        // exactly channel c.
                        Span<float> channelSpan = probabilities.Buffer.Slice(probabilities.Strides[0] * c, probabilities.Strides[0]).Span;
                        outChannel.Write<float>(0, channelSpan);

                        m_iplDevice.Gaussian(outChannel, 0, smoothed, sigma);

                        // Cancellation is checked after each device step; if it throws, the catch
                        // below disposes the partly filled image.
                        state.CancellationToken.ThrowIfCancellationRequested();

                        // The smoothed channel is read into the mapped memory and written from
                        // that same memory into channel c, then the buffer is unmapped before the
                        // next channel reuses it.
                        var map = tempArray.Map();
                        smoothed.Read<float>(0, new Span<float>(map.Data.ToPointer(), tempArray.Size));
                        probabilityImage.Write<float>(c, new Span<float>(map.Data.ToPointer(), tempArray.Size));
                        tempArray.Unmap();

                        state.CancellationToken.ThrowIfCancellationRequested();
                    }
                }
                else
                {
                    for (int c = 0; c < probabilities.Dimensions[0]; ++c)
                    {
                        Span<float> channelSpan = probabilities.Buffer.Slice(probabilities.Strides[0] * c, probabilities.Strides[0] * 1).Span;
                        probabilityImage.Write<float>(c, channelSpan);
                        state.CancellationToken.ThrowIfCancellationRequested();
                    }
                }

                block.ProbabilityImage = probabilityImage;
                m_monitor.Worked(SmoothingWorkUnit);
            }
            catch (Exception)
            {
                probabilityImage?.Dispose();
                throw;
            }
            finally
            {
                // Runs whether or not the block succeeded, so the input tensor is never kept
                // beyond this stage.
                block.InputImage = null;
            }

            watch.Stop();
            // Subtracting the inference time leaves only the time spent copying and smoothing.
            m_logger.Debug($"Cellpose: Smoothing block in {watch.ElapsedMilliseconds - inferenceTime} ms");
            return block;
        }

        /// <summary>
        /// Computes labels from ProbabilityImage on the device and turns them into objects in
        /// SegmentationBlock.Objects, each connected piece of a label becoming its own object. The
        /// path depends on whether the scaled bordered region fits inside the unscaled one: if so,
        /// labels are computed at the scaled size and read back directly; otherwise they are
        /// upscaled piece by piece. ProbabilityImage is disposed in every case.
        /// </summary>
        public CellposeBlock PostprocessBlock(CellposeBlock block, ProducerConsumerState state)
        {
            try
            {
                Stopwatch watch = Stopwatch.StartNew();
                // Every dimension must fit. For example, scaled 100×100×10 against unscaled
                // 200×200×10 counts as smaller, while 300×100×10 does not, because its width is
                // larger.
                bool isBorderSmaller = (block.ScaledRegionWithBorder.Width <= block.RegionWithBorder.Width) && (block.ScaledRegionWithBorder.Height <= block.RegionWithBorder.Height) && (block.ScaledRegionWithBorder.Depth <= block.RegionWithBorder.Depth);
                // Slice-wise resampling is requested only when inference ran plane by plane in 2D.
                bool resampleSlice = !m_inferenceInfo.Perform3D;
                // A threshold of zero is passed when flow checking is turned off.
                double flowThreshold = m_settings.UseFlowThreshold ? m_settings.FlowThreshold : 0;
                ParallelOptions parallelOptions = new ParallelOptions { CancellationToken = state.CancellationToken };

                if (isBorderSmaller)
                {
                    using Image labelsWithBorders = new Image(m_iplDevice, PixelType.UInt, block.ScaledRegionWithBorder.Width, block.ScaledRegionWithBorder.Height,
                        block.ScaledRegionWithBorder.Depth, 1, true);
                    // The label count comes back through numOfLabels. Mask progress goes to a null
                    // monitor, and the stage instead reports CreateMaskWorkUnit as a single lump
                    // afterward.
                    m_iplDevice.ComputeCellposeMasks(
                        block.ProbabilityImage,
                        DLPreferences.CellposeNumOfIterations,
                        m_settings.ProbabilityThreshold,
                        flowThreshold,
                        labelsWithBorders,
                        resampleSlice,
                        15,
                        out int numOfLabels,
                        new IplProgressAdapter(new NullProgressMonitor(), 4.0),
                        state.CancellationToken);
                    long runtime = watch.ElapsedMilliseconds;
                    m_logger.Debug($"Cellpose: Create mask block in {runtime} ms");
                    m_monitor.Worked(CreateMaskWorkUnit);

                    // With no labels the object list stays the empty list set in ReadBlock.
                    if (numOfLabels > 0)
                    {
                        // Labels holds only the core region's voxels. The read starts at the
                        // core's corner relative to the scaled bordered region, which skips the
                        // border; for example, core left 120 and bordered left 100 give an x
                        // offset of 20.
                        ObjectCreatorRequest creatorRequest = new ObjectCreatorRequest { LabelCount = numOfLabels, Labels = new uint[block.SegmentationBlock.Region.Volume], Region = block.SegmentationBlock.Region };
                        // Get labels without border
                        labelsWithBorders.Read<uint>(
                            0,
                            block.SegmentationBlock.Region.Left - block.ScaledRegionWithBorder.Left,
                            block.SegmentationBlock.Region.Top - block.ScaledRegionWithBorder.Top,
                            block.SegmentationBlock.Region.Front - block.ScaledRegionWithBorder.Front,
                            block.SegmentationBlock.Region.Width,
                            block.SegmentationBlock.Region.Height,
                            block.SegmentationBlock.Region.Depth,
                            creatorRequest.Labels);

                        // The creator fills creatorRequest.Objects from the label array. Each mask
                        // is split into connected components in parallel, and empty pieces are
                        // dropped. ConcurrentBag keeps no order, so the order of objects can vary
                        // between runs.
                        m_creator.Process(creatorRequest, new NullProgressMonitor(state.CancellationToken));
                        ConcurrentBag<RegionMask3D> components = new ConcurrentBag<RegionMask3D>();
                        Parallel.ForEach(creatorRequest.Objects, parallelOptions, (mask) =>
                        {
                            foreach (var component in RegionMaskOperations3D.ExtractConnectedComponents(mask, true, state.CancellationToken))
                            {
                                if (component.IsEmpty == false)
                                {
                                    components.Add(component);
                                }
                            }
                        });
                        block.SegmentationBlock.Objects = components.ToList();
                    }

                    m_monitor.Worked(ConnectedComponentExtractionWorkUnit);
                    watch.Stop();
                    m_logger.Debug($"Cellpose: Postprocess block in {watch.ElapsedMilliseconds - runtime} ms");
                }
                else
                {
                    // Here the label image has the unscaled bordered size and is released when
                    // this block ends.
                    using (Image labelsWithBorders = new Image(m_iplDevice, PixelType.UInt, block.RegionWithBorder.Width, block.RegionWithBorder.Height,
                        block.RegionWithBorder.Depth, 1, true))
                    {
                        m_iplDevice.ComputeCellposeMasks(
                        block.ProbabilityImage,
                        DLPreferences.CellposeNumOfIterations,
                        m_settings.ProbabilityThreshold,
                        flowThreshold,
                        labelsWithBorders,
                        resampleSlice,
                        15,
                        out int numOfLabels,
                        new IplProgressAdapter(new NullProgressMonitor(), 4.0),
                        state.CancellationToken);
                        long runtime = watch.ElapsedMilliseconds;
                        m_logger.Debug($"Cellpose: Create mask block in {runtime} ms");
                        m_monitor.Worked(CreateMaskWorkUnit);

                        if (numOfLabels > 0)
                        {
                            // The core region is cut into pieces of at most 512 voxels per side,
                            // so only one piece's upscaled labels are held at a time.
                            IRegionSplitter splitter = new RegionSplitter(block.SegmentationBlock.Region, 512, 512, 512);

                            // Holds one accumulating mask per label index, and each piece's
                            // objects are unioned into the slot with the same index. This relies
                            // on creatorRequest.Objects holding numOfLabels entries in label
                            // order.
                            RegionMask3D[] masksForMerging = Enumerable.Range(0, numOfLabels).Select(i => new RegionMask3D()).ToArray();
                            ObjectCreatorRequest creatorRequest = new ObjectCreatorRequest { LabelCount = numOfLabels };
                            for (int splitIndex = 0; splitIndex < splitter.SplitCount; ++splitIndex)
                            {
                                // Each piece is grown by one voxel and clipped to the splitter's
                                // region, so neighboring pieces overlap by one voxel; Intersects
                                // writes the clipped region straight into the request. For
                                // example, a piece spanning x 512..1023 inside a region spanning
                                // 0..1535 becomes 511..1024.
                                splitter.Region.Intersects(ImageRegion.Expand(splitter.GetSplit(splitIndex), 1), out creatorRequest.Region);
                                using Image writableLabels = new Image(m_iplDevice, PixelType.UInt, creatorRequest.Region.Width, creatorRequest.Region.Height,
                                creatorRequest.Region.Depth, 1, false);
                                {
                                    // The piece's corner relative to the scaled bordered region is
                                    // passed with that region's size so the upscale reads the
                                    // matching labels. writableLabels is disposed at the end of
                                    // each iteration.
                                    int left = creatorRequest.Region.Left - block.ScaledRegionWithBorder.Left;
                                    int top = creatorRequest.Region.Top - block.ScaledRegionWithBorder.Top;
                                    int front = creatorRequest.Region.Front - block.ScaledRegionWithBorder.Front;
                                    m_iplDevice.UpscaleCellposeMasks(
                                        block.ProbabilityImage,
                                        labelsWithBorders,
                                        new Int3(block.ScaledRegionWithBorder.Width, block.ScaledRegionWithBorder.Height, block.ScaledRegionWithBorder.Depth),
                                        writableLabels,
                                        new Int3(left, top, front),
                                        m_settings.ProbabilityThreshold);

                                    // Each piece gets a fresh label array, while the request
                                    // object itself is reused across pieces.
                                    creatorRequest.Labels = writableLabels.Read<uint>(0);

                                    m_creator.Process(creatorRequest, new NullProgressMonitor(state.CancellationToken));
                                    // Each iteration touches only its own label slot, so the
                                    // parallel unions need no lock.
                                    Parallel.For(0, numOfLabels, parallelOptions, i => { masksForMerging[i] = RegionMaskOperations3D.Union(masksForMerging[i], creatorRequest.Objects[i]); });
                                }
                            }

                            // Components are extracted only after all pieces are merged. The
                            // one-voxel overlap lets the parts of a label from adjacent pieces
                            // join before the mask is split.
                            ConcurrentBag<RegionMask3D> components = new ConcurrentBag<RegionMask3D>();
                            Parallel.ForEach(masksForMerging, parallelOptions, (mask) =>
                            {
                            foreach (var component in RegionMaskOperations3D.ExtractConnectedComponents(mask, true, state.CancellationToken))
                                {
                                    if (component.IsEmpty == false)
                                    {
                                        components.Add(component);
                                    }
                                }
                            });
                            block.SegmentationBlock.Objects = components.ToList();
                        }

                        m_monitor.Worked(ConnectedComponentExtractionWorkUnit);
                        watch.Stop();
                        m_logger.Debug($"Cellpose: Connect components block in {watch.ElapsedMilliseconds - runtime} ms");
                    }
                }

                return block;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the device image never
                // outlives this stage.
                block.ProbabilityImage?.Dispose();
                block.ProbabilityImage = null;
            }
        }

        /// <summary>
        /// Groups one batch of tiles with its input tensor and slots for the model's flow and style
        /// outputs.
        /// </summary>
        class InferenceItem
        {
            public InferenceItem(Tile2D[] batch, DenseTensor<float> input)
            {
                Batch = batch;
                Input = input;
            }

            public Tile2D[] Batch { get; }

            public DenseTensor<float> Input { get; }

            public DenseTensor<float> Output { get; set; }

            public DenseTensor<float> Style { get; set; }
        }

        /// <summary>
        /// Builds a [2, depth, height, width] tensor for the region. Channel 0 comes from the first
        /// input channel, and channel 1 from the second, or zeros when only one channel is set or
        /// both entries are the same. Values are min-max normalized per channel with the frame's
        /// cached extrema. The monitor is checked after each plane, and the method returns null if
        /// it has been canceled.
        /// </summary>
        private DenseTensor<float> ReadSourceImage(ImageRegion sourceRegion, int frame)
        {
            float[] minIntensity = new float[m_input.InputChannels.Length];
            float[] scalingFactor = new float[m_input.InputChannels.Length];
            for (int c = 0; c < m_input.InputChannels.Length; c++)
            {
                // Missing extrema for any channel abort the read with an exception.
                var extrema = m_inferenceInfo.ExtremaCache.GetData(frame, m_input.InputChannels[c]);
                if (extrema == null)
                {
                    throw new ArgumentException("No Histogram info was found for this channel.");
                }

                // A zero range keeps a factor of 1, so a constant channel maps to zeros instead of
                // dividing by zero. For example, min 100 and max 1100 give a factor of 0.001, and
                // a value of 600 becomes 0.5.
                double inputIntensityRange = extrema.Maximum - extrema.Minimum;
                double scaling = inputIntensityRange != 0 ? 1 / inputIntensityRange : 1;
                scalingFactor[c] = (float)scaling;
                minIntensity[c] = (float)extrema.Minimum;
            }

            DenseTensor<float> output = new DenseTensor<float>(new[] { 2, sourceRegion.Depth, sourceRegion.Height, sourceRegion.Width }, false);
            Rectangle bounds = new Rectangle(sourceRegion.Left, sourceRegion.Top, sourceRegion.Width, sourceRegion.Height);

            int startLayer = sourceRegion.Front;
            var usableBounds = m_input.InputVoxelStorage.GetUsableDataBoundsForChannels(m_input.InputChannels);
            for (int z = 0; z < sourceRegion.Depth; ++z)
            {
                int layer = startLayer + z;
                // Strides[1] is one height×width plane. dataSpan is plane z of tensor channel 0,
                // and zeroSpan is plane z of tensor channel 1, one channel stride further on.
                Span<float> dataSpan = output.Buffer.Slice(z * output.Strides[1], output.Strides[1]).Span;
                Span<float> zeroSpan = output.Buffer.Slice(output.Strides[0] + z * output.Strides[1], output.Strides[1]).Span;

                // A repeated second channel is handled like a single one: only the first is read,
                // and tensor channel 1 is cleared.
                if (m_input.InputChannels.Length == 1 || (m_input.InputChannels[0] == m_input.InputChannels[1]))
                {
                    ReadImagePlane(m_input.InputVoxelStorage, usableBounds, bounds, m_input.InputChannels[0], layer, frame, minIntensity[0], scalingFactor[0], dataSpan);
                    zeroSpan.Clear();
                }
                else
                {
                    ReadImagePlane(m_input.InputVoxelStorage, usableBounds, bounds, m_input.InputChannels[0], layer, frame, minIntensity[0], scalingFactor[0], dataSpan);
                    ReadImagePlane(m_input.InputVoxelStorage, usableBounds, bounds, m_input.InputChannels[1], layer, frame, minIntensity[1], scalingFactor[1], zeroSpan);
                }

                if (m_monitor.IsCanceled)
                {
                    return null;
                }
            }

            return output;
        }

        /// <summary>
        /// Reads one plane of a channel, or one component of a compound pixel, and writes it
        /// normalized into output, which must hold at least width×height floats. Compound pixels
        /// are read whole and the requested component is copied out. For planes outside the usable
        /// z range nothing is read, so extraction works on the buffer as CreateArray returned it.
        /// Non-compound channels are read straight into the component buffer with no z check.
        /// </summary>
        private static void ReadImagePlane(VoxelStorage inputStorage, Bounds4D usableBounds, Rectangle bounds, ChannelIdentifierWithComponent channel, int z, int t, float inputMinIntensity, float scalingFactor, Span<float> output)
        {
            int pixelsInPlane = bounds.Width * bounds.Height;
            var componentInfo = channel.Channel.PixelType.Info();
            Array componentBuffer = componentInfo.ComponentType.Info().CreateArray(pixelsInPlane);
            if (componentInfo is ICompoundPixelTypeInformation compoundInfo)
            {
                Array channelBuffer = compoundInfo.CreateArray(pixelsInPlane);
                if (z >= usableBounds.Z1 && z <= usableBounds.Z2)
                {
                    inputStorage.ReadChannel(bounds, channelBuffer, 0, t, z, channel.Channel);
                }

                compoundInfo.ExtractComponent(channelBuffer, componentBuffer, channel.Component, 0);
            }
            else
            {
                inputStorage.ReadChannel(bounds, componentBuffer, 0, t, z, channel.Channel);
            }

            Normalize(componentBuffer, inputMinIntensity, scalingFactor, output);
        }

        /// <summary>
        /// Boxes each element through GetValue and converts it to float, so any numeric element
        /// type works. It writes data.Length values and relies on normalized being at least that
        /// long.
        /// </summary>
        private static void Normalize(Array data, float inputMinIntensity, float scalingFactor, Span<float> normalized)
        {
            for (int i = 0; i < data.Length; i++)
            {
                normalized[i] = ((Convert.ToSingle(data.GetValue(i)) - inputMinIntensity) * scalingFactor);
            }
        }

        /// <summary>
        /// Fills output, shaped [3, z, y, x], with predictions for input by cutting every z plane
        /// into overlapping model-sized tiles. The tiles are grouped into batches of
        /// CustomNumOfBatch, with up to NumOfParallelBatches batches running at once. If a style
        /// array is given, it must have length 256; it is zeroed, summed over all batches and
        /// divided by splitter.Count.
        /// </summary>
        private void InferCore(DenseTensor<float> input, DenseTensor<float> output, [Optional] double[] style)
        {
            // Output must match the input's z, y and x sizes; only the channel count may differ.
            if (output.Dimensions[3] != input.Dimensions[3] || output.Dimensions[2] != input.Dimensions[2] || output.Dimensions[1] != input.Dimensions[1])
            {
                throw new ArgumentException("Invalid output buffer dimensions.");
            }

            if (output.Dimensions[0] != 3)
            {
                throw new ArgumentException("Invalid output buffer format.");
            }

            if (style != null)
            {
                if (style.Length != 256)
                {
                    throw new ArgumentException("Invalid style vector length.");
                }

                Array.Clear(style, 0, style.Length);
            }

            int borderExtent = m_settings.UseOptimizedBorderOverlap ? (int)Math.Ceiling(OverlapFraction * m_inferenceInfo.Metadata.InputShape.X) : (int)(LegacyOverlapFraction * m_inferenceInfo.Metadata.InputShape.X);
            var splitter = new FixedTotalAreaSplitter(new Rectangle(0, 0, input.Dimensions[3], input.Dimensions[2]), m_inferenceInfo.Metadata.InputShape.X,
                m_inferenceInfo.Metadata.InputShape.Y, borderExtent, input.Dimensions[1]);
            Tile2D[][] batches = splitter.EnumerateBatches(m_inferenceInfo.CustomNumOfBatch).ToArray();
            DenseTensor<float> weights = null;
            // Weights are allocated only when the plane's width or height differs from
            // InputShape.X. Without them, tiles are written directly instead of blended.
            if (input.Dimensions[3] != m_inferenceInfo.Metadata.InputShape.X || input.Dimensions[2] != m_inferenceInfo.Metadata.InputShape.X)
            {
                weights = new DenseTensor<float>(new[] { output.Dimensions[1], output.Dimensions[2], output.Dimensions[3] });
            }

            try
            {
                var inputShape = new ModelShape
                {
                    B = m_inferenceInfo.CustomNumOfBatch,
                    C = m_inferenceInfo.Metadata.InputShape.C,
                    X = m_inferenceInfo.Metadata.InputShape.X,
                    Y = m_inferenceInfo.Metadata.InputShape.Y,
                    Z = m_inferenceInfo.Metadata.InputShape.Z
                };
                var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = m_inferenceInfo.NumOfParallelBatches };
                // This gives roughly InferenceWorkUnit reports per call. With 45 batches the step
                // is 4, giving 11 reports; with fewer than 10 batches every batch reports.
                int progressUpdateStep = Math.Max(1, batches.Length / InferenceWorkUnit);
                int counter = 0;
                // Each batch checks the monitor first, so after cancellation the remaining batches
                // do nothing and output keeps whatever was already written.
                Parallel.ForEach(batches, parallelOptions, (batch) =>
                {
                    if (m_monitor.IsCanceled)
                    {
                        return;
                    }

                    InferBatch(m_session, m_inferenceInfo.Metadata.InputName, inputShape, batch, input, output, weights, style,
                        progressUpdateStep, ref counter, m_monitor);
                });
                // Averaging runs once, after all batches have finished blending. A cancellation
                // exception skips it.
                if (weights != null)
                {
                    TensorUtil.ResolveAverage(output, weights);
                }
            }
            catch (OperationCanceledException)
            {
                //expected
            }

            if (style != null)
            {
                // For example, with splitter.Count 12 every summed style value is multiplied by
                // 1/12.
                double averageScaling = 1.0 / splitter.Count;
                for (int i = 0; i < style.Length; ++i)
                {
                    style[i] *= averageScaling;
                }
            }
        }

        /// <summary>
        /// In 2D mode one InferCore pass predicts each z plane independently. In 3D mode the input
        /// is also transposed so that x, and then y, becomes the slice axis; each orientation is
        /// inferred, and CombineTransposedOutputs merges the three into a four-channel result. Each
        /// transpose runs on a background task while the previous inference runs.
        /// </summary>
        private DenseTensor<float> InferFlow(DenseTensor<float> input, bool perform3D)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            // Input must be [2, z, y, x], the layout built by ReadSourceImage.
            if (input.Dimensions.Length != 4 || input.Dimensions[0] != 2)
            {
                throw new ArgumentException("Invalid input dimensions.");
            }

            if (perform3D == false)
            {
                int[] outputDimensions = new int[4] { 3, input.Dimensions[1], input.Dimensions[2], input.Dimensions[3] };
                var outputXY = new DenseTensor<float>(outputDimensions);
                InferCore(input, outputXY);
                return outputXY;
            }

            DenseTensor<float> output = new DenseTensor<float>(new[] { 3, input.Dimensions[1], input.Dimensions[2], input.Dimensions[3] });
            // outputZX is [3, y, x, z] and outputYZ is [3, x, z, y], matching the transposes with
            // axes (2,3,1) and (3,1,2).
            DenseTensor<float> outputZX = new DenseTensor<float>(new[] { 3, input.Dimensions[2], input.Dimensions[3], input.Dimensions[1] });
            DenseTensor<float> outputYZ = new DenseTensor<float>(new[] { 3, input.Dimensions[3], input.Dimensions[1], input.Dimensions[2] });

            Task<DenseTensor<float>> t1 = Task.Run(() =>
            {
                var transposedInput = TensorUtil.Transpose(input, 3, 1, 2);
                return transposedInput;
            }, m_monitor.Token);

            InferCore(input, output);

            // Result waits for the first transpose; the second starts only afterward, so just one
            // transpose runs at a time.
            DenseTensor<float> transposedInput2 = t1.Result;
            Task<DenseTensor<float>> t2 = Task.Run(() =>
            {
                var transposedInput = TensorUtil.Transpose(input, 2, 3, 1);
                return transposedInput;
            }, m_monitor.Token);
            InferCore(transposedInput2, outputYZ);

            DenseTensor<float> transposedInput3 = t2.Result;
            InferCore(transposedInput3, outputZX);

            return CombineTransposedOutputs(output, outputZX, outputYZ);
        }

        /// <summary>
        /// Runs one batch through the session and adds its results to the shared output and style.
        /// Tiles are copied into a [B, C, Y, X] tensor. If the batch has fewer tiles than B, the
        /// remaining slots stay zero and are ignored, because only batch.Length entries are read
        /// back.
        /// </summary>
        private static void InferBatch(InferenceSession sessionWrapper, string modelInputName, ModelShape shape, Tile2D[] batch,
            DenseTensor<float> input, DenseTensor<float> output, DenseTensor<float> weights, double[] style, int progressSteps, ref int stepCounter, ParallelProgressMonitor monitor)
        {
            DenseTensor<float> sessionInput = new DenseTensor<float>(new[] { shape.B, shape.C, shape.Y, shape.X });
            for (int i = 0; i < batch.Length; ++i)
            {
                input.ExtractTile2D(batch[i].X, batch[i].Y, batch[i].Plane, sessionInput.Batch(i));
            }

            var inputValue = NamedOnnxValue.CreateFromTensor(modelInputName, sessionInput);
            using (var result1 = sessionWrapper.Run(new[] { inputValue }))
            {
                if (output != null)
                {
                    // The first session output holds the flow predictions for each batch entry.
                    // Blending is locked on weights because parallel batches write overlapping
                    // tiles; direct writes take no lock.
                    DenseTensor<float> tempOutput1 = result1.First().AsTensor<float>().ToDenseTensor();
                    for (int i = 0; i < batch.Length; ++i)
                    {
                        if (weights != null)
                        {
                            lock (weights)
                            {
                                tempOutput1.Batch(i).BlendTile2D(batch[i].Border, batch[i].X, batch[i].Y, batch[i].Plane, output, weights);
                            }
                        }
                        else
                        {
                            tempOutput1.Batch(i).WriteTile2DFast(batch[i].X, batch[i].Y, batch[i].Plane, output);
                        }
                    }
                }

                if (style != null)
                {
                    // The second session output is read as the style vector for each entry, and
                    // its first style.Length values are added under a lock on style so parallel
                    // batches do not interleave their sums.
                    DenseTensor<float> tempOutput2 = result1.Skip(1).First().AsTensor<float>().ToDenseTensor();
                    lock (style)
                    {
                        for (int i = 0; i < batch.Length; ++i)
                        {
                            Span<float> tmp = tempOutput2.Buffer.Slice(i * tempOutput2.Strides[0]).Span;
                            for (int j = 0; j < style.Length; ++j)
                            {
                                style[j] += tmp[j];
                            }
                        }
                    }
                }
            }

            // stepCounter is shared by all parallel batches through ref, so it is updated under
            // the monitor lock and reset on each report. With a step of 4, reports happen after
            // every fourth batch.
            lock (monitor)
            {
                ++stepCounter;
                if (stepCounter == progressSteps)
                {
                    stepCounter = 0;
                    monitor.Worked(1);
                }
            }
        }

        /// <summary>
        /// Builds a [4, z, y, x] tensor from the three orientation passes, one z plane per parallel
        /// iteration, leaving one core free. Channel 0 copies the XY pass, and channels 1 and 2
        /// copy the ZX and YZ passes through their own index layouts. Channel 3 sums one entry from
        /// each pass.
        /// </summary>
        private static DenseTensor<float> CombineTransposedOutputs(DenseTensor<float> outputXY, DenseTensor<float> outputZX, DenseTensor<float> outputYZ)
        {
            DenseTensor<float> output = new DenseTensor<float>(new[] { 4, outputXY.Dimensions[1], outputXY.Dimensions[2], outputXY.Dimensions[3] });
            var parallelOptions = new ParallelOptions() { MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount - 1) };
            Parallel.For(0, output.Dimensions[1], parallelOptions, z =>
            {
                Span<float> xySpan = outputXY.Buffer.Slice(z * outputXY.Strides[1]).Span;
                Span<float> yzSpan = outputYZ.Buffer.Slice(z * outputYZ.Strides[1]).Span;
                Span<float> zxSpan = outputZX.Buffer.Slice(z * outputZX.Strides[1]).Span;
                Span<float> destSpan0 = output.Buffer.Slice(z * output.Strides[1]).Span;
                Span<float> destSpan1 = output.Buffer.Slice(1 * output.Strides[0] + z * output.Strides[1]).Span;
                Span<float> destSpan2 = output.Buffer.Slice(2 * output.Strides[0] + z * output.Strides[1]).Span;
                Span<float> destSpan3 = output.Buffer.Slice(3 * output.Strides[0] + z * output.Strides[1]).Span;

                for (int y = 0; y < output.Dimensions[2]; ++y)
                {
                    for (int x = 0; x < output.Dimensions[3]; ++x)
                    {
                        // i indexes the XY layout, j the ZX layout using its third dimension as
                        // row length, and k the YZ layout with x and y swapped. For example, with
                        // width 100 and depth 10, at y 2 and x 5: i = 205, j = 205 and k = 52.
                        int i = y * output.Dimensions[3] + x;
                        int j = y * outputZX.Dimensions[2] + x;
                        int k = x * outputYZ.Dimensions[2] + y;

                        destSpan0[i] = xySpan[i];
                        destSpan1[i] = zxSpan[j];
                        destSpan2[i] = yzSpan[k];
                        // Channel 3 adds the entries at offsets 3i+1, 3k and 3j+2 of the three
                        // plane spans.
                        destSpan3[i] = xySpan[i * 3 + 1] + yzSpan[k * 3] + zxSpan[j * 3 + 2];

                    }
                }
            });
            return output;
        }
    }
}
