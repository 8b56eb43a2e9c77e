/*
 * Runs one of several older-style image evaluations on a cropped image extent and returns what its
 * aggregator collected. The public Evaluate packs the request, per-voxel memory estimates and a
 * filter kernel into a LegacyEvaluationRequest, picks an aggregator by evaluator kind, and hands
 * both to one private routine. Extrema evaluators run a registry filter either on the whole
 * cropped volume or on a small center-outward sample of tiles that pass a variance check. Mean and
 * histogram evaluators read one plane at a time, optionally downscaled, across the frames and
 * planes of the cropped bounds. The routines poll the progress monitor for cancellation after
 * reads and processing steps, and the aggregator is the only state carried back to the caller.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.runner;
using System;
using System.Drawing;
using System.Linq;
using calnera.analysis.utils;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;
using calnera.ImageAbstraction;
using ImageEvaluationStorage = calnera.analysis.core.Storage;

namespace calnera.analysis.imageEvaluation
{
    /// <summary>
    /// T must be an ImageEvaluation class type that matches the aggregator chosen for the
    /// evaluator. The class has no fields, so each static call works only on its arguments.
    /// </summary>
    public class LegacyImageEvaluator<T> where T : class, ImageEvaluation
    {
        #region public

        /// <summary>
        /// The frame is taken from the first time index of the cropped bounds, so the tiled and
        /// whole-volume paths read only that frame. The kernel comes from request.Settings[0], so
        /// Settings needs at least one entry even for the histogram evaluators, which later replace
        /// it.
        /// </summary>
        public static T[] Evaluate(EvaluationRequest request, LegacyEvaluator evaluator, IProgressMonitor monitor)
        {
            PixelSize pixelSize = request.Extent.PixelSize;
            PixelType pixelType = request.Extent.PixelType;

            var legacyRequest = new LegacyEvaluationRequest
            {
                EvaluatorId = request.EvaluatorId,
                Settings = request.Settings,
                EvaluationFlags = request.EvaluationFlags,
                Storage = request.Storage,
                Extent = request.Extent,
                Channel = request.Channel,
                Frame = request.Extent.CroppedBounds.T1,
                EvaluatorOverallVoxelSizeDuringProcessing = LegacyProcessingPropertiesHolder.GetEvaluatorOverallVoxelSize(evaluator, pixelType),
                FilterOverallVoxelSizeDuringProcessing = LegacyProcessingPropertiesHolder.GetFilterOverallVoxelSize(evaluator, pixelType),
                FilterMaximumVoxelSizeDuringProcessing = LegacyProcessingPropertiesHolder.GetFilterMaximumVoxelSize(evaluator, pixelType),
                FilterKernelSize = LegacyProcessingPropertiesHolder.GetKernel(evaluator, request.Settings[0], pixelSize)
            };

            IImageEvaluationAggregator<T> aggregator = null;

            switch (evaluator)
            {
                case LegacyEvaluator.MembraneEnhancement:
                case LegacyEvaluator.ObjectnessMeasure:
                    aggregator = new ExtremaAggregator() as IImageEvaluationAggregator<T>;
                    // The bool result is ignored. When tiling is not required, the whole cropped
                    // volume is evaluated as one block.
                    Evaluate(legacyRequest, aggregator, monitor);
                    break;
                case LegacyEvaluator.Mean:
                    aggregator = new StatisticsAggregator() as IImageEvaluationAggregator<T>;
                    // The returned OperationResult is not inspected here. On error or cancel the
                    // caller gets whatever the aggregator holds at that point.
                    EvaluateMean(legacyRequest, aggregator, monitor);
                    break;
                case LegacyEvaluator.ColorRangeBasedHistogram:
                    aggregator = new HistogramAggregator() as IImageEvaluationAggregator<T>;
                    EvaluateColorRangeBasedHistogram(legacyRequest, aggregator, monitor);
                    break;
                case LegacyEvaluator.AutoThreshold:
                    aggregator = new HistogramAggregator() as IImageEvaluationAggregator<T>;
                    EvaluateAutoThreshold(legacyRequest, aggregator, monitor);
                    break;
            }

            // If the evaluator is outside the four handled cases, or T does not match the
            // aggregator's type so the as-cast yields null, the caller gets a one-element array
            // whose element is null.
            return aggregator == null ? new T[1] : aggregator.GetEvaluation();
        }

        #endregion

        #region private

        /// <summary>
        /// Samples about one percent of the tiles, and at least one, starting from the center of
        /// the volume outward. Only tiles with enough variance count toward that number. When
        /// tiling is not required, the whole cropped volume is processed as one block. Returns
        /// false on cancel.
        /// </summary>
        private static bool Evaluate(LegacyEvaluationRequest request, IImageEvaluationAggregator<T> aggregator, IProgressMonitor monitor)
        {
            // A missing descriptor and a created object that is not an ImageEvaluationFilter both
            // end in the same exception.
            var imageEvaluationFilterDescriptor = ProcessingRegistry.Registry().GetProcessingObjectDescriptor(request.EvaluatorId);
            if (imageEvaluationFilterDescriptor == null)
                throw (new Exception("Necessary evaluator could not be loaded"));

            var imageEvaulationFilter = imageEvaluationFilterDescriptor.CreateInstance(request.Settings) as ImageEvaluationFilter;
            if (imageEvaulationFilter == null)
                throw (new Exception("Necessary evaluator could not be loaded"));

            // The filter is initialized with the storage's pixel size and type, not those of the
            // cropped request extent.
            PixelSize size = request.Storage.Extent.PixelSize;
            PixelType type = request.Storage.Extent.PixelType;

            if (!IsTilingRequired(request))
            {
                ImageRegion wholeRegion = request.Extent.ToImageRegion();
                // Five progress units: one for reading the block and four for processing it.
                monitor.BeginTask(5);
                try
                {
                    imageEvaulationFilter.Initialize(size, type);
                    ProcessingBlock wholeBlock = ReadBlock(request, wholeRegion, new SubProgressMonitor(monitor, 1));
                    if (monitor.IsCanceled)
                        return false;
                    T[] wholeResults = imageEvaulationFilter
                        .ProcessBlock(wholeBlock, wholeBlock.Bounds, new SubProgressMonitor(monitor, 4))
                        ?.OfType<T>().ToArray();
                    if (monitor.IsCanceled)
                        return false;
                    aggregator.Aggregate(wholeResults, 1);
                    return true;
                }
                finally
                {
                    // Finish runs even on cancel or exception, so every Initialize is paired with
                    // it.
                    imageEvaulationFilter.Finish();
                }
            }

            // SplitFrame builds a single splitter, so ordering by volume simply takes that one.
            var selectedSplitter = SplitFrame(request).OrderBy(splitter => splitter.Region.Volume).First();
            int numSplits = selectedSplitter.SplitCount;

            // About one percent of the tiles, rounded up and at least one. For example, 250 splits
            // gives ceil(2.5) = 3 tiles, and 50 splits gives ceil(0.5) = 1.
            int numResults = Math.Max(1, (int)Math.Ceiling(numSplits * 0.01));
            monitor.BeginTask(numResults * 5);

            // The loop stops once numResults good blocks have been aggregated or every split has
            // been visited. Rejected blocks do not advance successfulIndex.
            for (int i = 0, successfulIndex = 0; (i < numSplits) && (successfulIndex < numResults); ++i)
            {
                if (monitor.IsCanceled)
                    return false;

                // Index i is mapped so that tiles near the volume center are visited first.
                ImageRegion region = GetEvaluationRegion(selectedSplitter, i);
                ProcessingBlock processingBlock = null;
                // Estimated bytes for this tile: the per-voxel estimate times the tile's voxel
                // count.
                long requestSize = request.EvaluatorOverallVoxelSizeDuringProcessing * region.Volume;

                try
                {
                    // this is the easiest way we could come up with to simulate the legacy
                    // allocation behaviour, also the legacy memory usage measuring does not
                    // reflect the values we kept in computing our legacy memory estimations
                    GC.Collect();
                    // The same requestSize is removed in the finally block, so the pressure stays
                    // balanced on early return or exception.
                    GC.AddMemoryPressure(requestSize);

                    imageEvaulationFilter.Initialize(size, type);

                    monitor.BeginTask("Process block", 5);

                    processingBlock = ReadBlock(request, region, new SubProgressMonitor(monitor, 1));

                    if (monitor.IsCanceled)
                        return false;

                    // Low-variance blocks are skipped without counting. A mostly flat image may
                    // therefore read every tile while aggregating fewer than numResults.
                    if (IsGoodBlock(processingBlock))
                    {
                        T[] evaluationResults = imageEvaulationFilter
                            .ProcessBlock(processingBlock, processingBlock.Bounds, new SubProgressMonitor(monitor, 4))
                            ?.OfType<T>().ToArray();

                        if (monitor.IsCanceled)
                            return false;

                        // Each accepted tile carries weight 1, regardless of its size.
                        aggregator.Aggregate(evaluationResults, 1);

                        successfulIndex++;
                    }
                }
                finally
                {
                    imageEvaulationFilter.Finish();

                    GC.RemoveMemoryPressure(requestSize);
                    processingBlock = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Splits the linear index into x, y and z counters with x fastest, maps each counter to a
        /// center-outward position, and recombines them into the splitter's own index order.
        /// </summary>
        private static ImageRegion GetEvaluationRegion(RegionSplitter splitter, int index)
        {
            int xSplits = splitter.Splits(0);
            int ySplits = splitter.Splits(1);
            int zSplits = splitter.Splits(2);

            // Example: with xSplits 3 and ySplits 2, index 7 gives z = 7 / 6 = 1, y = (7 % 6) / 3
            // = 0 and x = 7 % 3 = 1.
            int z = index / (xSplits * ySplits);
            int y = (index % (xSplits * ySplits)) / xSplits;
            int x = index % xSplits;

            int xSplit = GetIndex(xSplits, x);
            int ySplit = GetIndex(ySplits, y);
            int zSplit = GetIndex(zSplits, z);

            return splitter.GetSplit(xSplit + xSplits * (ySplit + zSplit * ySplits));
        }

        /// <summary>
        /// Alternates around the center. For 5 splits the center is 2 and i = 0..4 maps to 2, 1, 3,
        /// 0, 4. For 4 splits it maps to 2, 1, 3, 0, so each position in range is produced once.
        /// </summary>
        private static int GetIndex(int splits, int i)
        {
            int center = splits / 2;
            if ((i % 2) == 0)                   // even
                return center + i / 2;
            else                                // odd
                return center - (i + 1) / 2;
        }

        /// <summary>
        /// Fills the block plane by plane, with each plane stored as a contiguous Width × Height
        /// slab in z order. Returns null on cancel, and callers check IsCanceled before using the
        /// result.
        /// </summary>
        private static ProcessingBlock ReadBlock(LegacyEvaluationRequest request, ImageRegion region, IProgressMonitor monitor)
        {
            monitor.BeginTask("Loading planes", region.Depth);

            ProcessingBlock processingBlock = InitBlock(request, region);

            var planeRectangle = new Rectangle(region.Left, region.Top, region.Width, region.Height);
            int planeVoxelCount = region.Width * region.Height;

            Bounds4D usableBounds = VoxelStorageUtil.GetUsableDataBoundsForChannel(request.Storage, request.Channel);

            for (int z = region.Front, planeOutput = 0; z <= region.Back; ++z)
            {
                // Planes outside the channel's usable z range reuse the nearest usable plane. For
                // example, with usable z 2..10, a request for z 0 reads plane 2.
                int clampedZ = Math.Max(usableBounds.Z1, Math.Min(usableBounds.Z2, z));

                // planeOutput is the element offset of this plane's slab in the shared buffer.
                request.Storage.ReadChannel(planeRectangle, processingBlock.Buffer, planeOutput, request.Frame, clampedZ, request.Channel, BorderHandlingMode.Nearest);

                planeOutput += planeVoxelCount;

                if (monitor.IsCanceled)
                    return null;

                monitor.Worked();
            }

            return processingBlock;
        }

        /// <summary>
        /// Variance thresholds grow with the bit depth of the integer type. For Float32,
        /// double.Epsilon means any positive variance passes. Other pixel types are never accepted.
        /// </summary>
        private static bool IsGoodBlock(ProcessingBlock block)
        {
            switch (block.Type)
            {
                case PixelType.UInt8:    return IsGoodBlock<Byte>(block, PixelTypeConverter.GetConverter<Byte>(), 5);
                case PixelType.UInt16:   return IsGoodBlock<UInt16>(block, PixelTypeConverter.GetConverter<UInt16>(), 50);
                case PixelType.UInt32:   return IsGoodBlock<UInt32>(block, PixelTypeConverter.GetConverter<UInt32>(), 500);
                case PixelType.Float32:             return IsGoodBlock<float>(block, PixelTypeConverter.GetConverter<float>(), double.Epsilon);
                default:                            return false;
            }
        }

        /// <summary>
        /// Inside this method PixelType names the generic parameter, not the enum. The buffer cast
        /// yields the typed array matching the block's type.
        /// </summary>
        private static bool IsGoodBlock<PixelType>(ProcessingBlock block, IPixelTypeConverter<PixelType> converter, double varianceThreshold)
        {
            PixelType[] buffer = block.Buffer as PixelType[];
            double sumOfSquares = 0;
            double sum = 0;
            int pixelCount = 0;

            // Every second voxel along each axis is sampled. A 4×4×1 block samples x and y in {0,
            // 2} at z 0, which is 4 values.
            for (int x = 0; x < block.Bounds.SizeX; x += 2)
            {
                for (int y = 0; y < block.Bounds.SizeY; y += 2)
                {
                    for (int z = 0; z < block.Bounds.SizeZ; z += 2)
                    {
                        // The index uses SizeX as the row stride and SizeX × SizeY as the plane
                        // stride, matching the layout written by ReadBlock.
                        double value = converter.ToDouble(buffer[x + block.Bounds.SizeX * (y + block.Bounds.SizeY * z)]);

                        sumOfSquares += value * value;
                        sum += value;
                        pixelCount++;
                    }
                }
            }

            if (pixelCount == 0)
                return false;

            double mean = sum / pixelCount;

            // Variance is computed as the mean of squares minus the squared mean. Samples 10, 10,
            // 20, 20 give 250 − 15² = 25, which passes the UInt8 threshold of 5.
            double variance = sumOfSquares / pixelCount - (mean * mean);

            // A variance equal to the threshold is still rejected.
            if (variance <= varianceThreshold)
                return false;

            return true;
        }

        /// <summary>
        /// Allocates a typed buffer with one element per voxel of the region and sets the block
        /// bounds to the region's edges at the request frame. The pixel sizes are not scaled.
        /// </summary>
        private static ProcessingBlock InitBlock(LegacyEvaluationRequest request, ImageRegion region)
        {
            long voxelCount = region.Volume;
            Array buffer;

            switch (request.Storage.Extent.PixelType)
            {
                case PixelType.UInt8:
                    buffer = new byte[voxelCount];
                    break;
                case PixelType.UInt16:
                    buffer = new ushort[voxelCount];
                    break;
                case PixelType.UInt32:
                    buffer = new uint[voxelCount];
                    break;
                case PixelType.Float32:
                    buffer = new float[voxelCount];
                    break;
                default:
                    throw new Exception("Invalid pixel type");
            }

            return new ProcessingBlock
            {
                Bounds = new BlockBounds
                {
                    X1 = region.Left,
                    X2 = region.Right,
                    Y1 = region.Top,
                    Y2 = region.Bottom,
                    Z1 = region.Front,
                    Z2 = region.Back,
                    T = request.Frame,
                    PixelSizeX = request.Storage.Extent.PixelSize.X,
                    PixelSizeY = request.Storage.Extent.PixelSize.Y,
                    PixelSizeZ = request.Storage.Extent.PixelSize.Z
                },
                Type = request.Storage.Extent.PixelType,
                Buffer = buffer,
            };
        }

        /// <summary>
        /// Any one of three conditions is enough to tile.
        /// </summary>
        private static bool IsTilingRequired(LegacyEvaluationRequest request)
        {
            // legacy processors always processed one plane at a time
            // so we can only tile if we can expect more than one plane
            if (request.EvaluationFlags.HasFlag(ProcessingFlags.PlaneWise))
            {
                if (request.Extent.CroppedBounds.SizeZ > 1)
                    return true;
            }

            // The voxel count uses the whole cropped extent across all of its planes.
            long voxelCount = request.Extent.CroppedBounds.Volume;

            long availableMemory = Memory.AvailableMemory();
            // Example: 1000 × 1000 × 100 voxels at 8 estimated bytes each needs 800,000,000 bytes;
            // if less memory is available, the volume is tiled.
            if ((voxelCount * request.FilterOverallVoxelSizeDuringProcessing) > availableMemory)
            {
                return true;
            }

            long maximumMemory = Memory.MaxInternalBlockSize();
            // Tiling is also required if the per-voxel peak estimate exceeds the largest single
            // internal block, even when total memory suffices.
            if ((voxelCount * request.FilterMaximumVoxelSizeDuringProcessing) > maximumMemory)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one splitter over the whole cropped region from the kernel radii and the two
        /// per-voxel memory estimates. The caller reads the tile count and the tiles from it.
        /// </summary>
        private static RegionSplitter[] SplitFrame(LegacyEvaluationRequest request)
        {
            KernelSize legacyKernel = request.FilterKernelSize;
            var processingProperties = new ProcessingProperties(legacyKernel.RadiusX, legacyKernel.RadiusY, legacyKernel.RadiusZ,
                request.FilterMaximumVoxelSizeDuringProcessing, request.FilterOverallVoxelSizeDuringProcessing);

            int s = 0;

            // Split reduction is requested for plane-wise evaluation, or when the cropped depth is
            // smaller than the kernel's z size.
            var needReductionOfSplits = request.EvaluationFlags.HasFlag(ProcessingFlags.PlaneWise) ||
                                        (request.Extent.CroppedBounds.SizeZ < processingProperties.Kernel.SizeZ);

            var splitters = new RegionSplitter[1];

            ImageRegion region = request.Extent.ToImageRegion();

            splitters[s++] = new RegionSplitter(region, processingProperties, 1, needReductionOfSplits, int.MaxValue, 1);

            return splitters;
        }

        /// <summary>
        /// Builds a single histogram over every plane of every frame in the cropped bounds,
        /// downscaled by the global zoom, and aggregates it once at the end. Channel and range
        /// problems return an error before anything is read.
        /// </summary>
        private static OperationResult EvaluateAutoThreshold(LegacyEvaluationRequest request,
            IImageEvaluationAggregator<T> aggregator, IProgressMonitor monitor)
        {
            PixelSize size = ((ImageEvaluationStorage) request.Storage).Extent.PixelSize;
            PixelType type = ((ImageEvaluationStorage) request.Storage).Extent.PixelType;

            if (!AnalysisValidation.CheckChannel((ImageEvaluationStorage) request.Storage, request.Channel))
                return OperationResult.Error("no channel");

            ChannelSettings ticSet = request.Storage.GetChannelSettings(request.Channel);

            Extrema extrema;
            // Integer types use their full value range. Other types, such as Float32, use the
            // channel's display range.
            switch (type)
            {
                case PixelType.UInt8:
                    extrema = new Extrema {Minimum = 0, Maximum = 255};
                    break;
                case PixelType.UInt16:
                    extrema = new Extrema {Minimum = 0, Maximum = 0xffff};
                    break;
                case PixelType.UInt32:
                    extrema = new Extrema {Minimum = 0, Maximum = 0xffffffff};
                    break;
                default:
                    extrema = new Extrema {Minimum = ticSet.RangeMin, Maximum = ticSet.RangeMax};
                    break;
            }

            // An empty range with equal minimum and maximum passes this check; only a reversed
            // range fails.
            if (extrema.Minimum > extrema.Maximum)
                return OperationResult.Error("invalid range");

            // Overwrites EvaluatorId and Settings on the request object passed in, replacing the
            // settings used to derive the kernel with histogram settings for the same extrema.
            request.EvaluatorId = ImageEvaluationIdentifiers.HistogramEvaluatorID;
            request.Settings =
            [
                HistogramSettings.FromExtrema(extrema, request.Extent.PixelType)
            ];

            var evaluator = new LegacyHistogramCalculator(type, extrema.Minimum, extrema.Maximum);
            Bounds4D bounds = request.Extent.CroppedBounds;
            Rectangle boundingRect = bounds.Bounds2D;
            Bounds4D usableBounds = VoxelStorageUtil.GetUsableDataBoundsForChannel(request.Storage, request.Channel);
            Rectangle boundingRectUnShifted = usableBounds.Bounds2D;

            // The zoom is derived from the cropped rectangle, and both the cropped and usable
            // rectangles are scaled by it so they stay aligned.
            var zoom = GetGlobalZoom(boundingRect);

            boundingRect.Zoom(zoom);
            boundingRectUnShifted.Zoom(zoom);

            // Two progress units per plane: one from ReadPlane's sub-monitor and one from Worked.
            monitor.BeginTask("Process block", request.Extent.CroppedBounds.SizeT * request.Extent.CroppedBounds.SizeZ * 2);
            for (int t = request.Extent.CroppedBounds.T1; t <= request.Extent.CroppedBounds.T2; ++t)
            {
                for (int z = request.Extent.CroppedBounds.Z1; z <= request.Extent.CroppedBounds.Z2; ++z)
                {
                    if (monitor.IsCanceled)
                    {
                        return OperationResult.Canceled();
                    }
                    else
                    {
                        ProcessingBlock plane = null;

                        try
                        {
                            plane = ReadPlane(request, boundingRectUnShifted, boundingRect, t, z, zoom,
                                new SubProgressMonitor(monitor, 1));
                            if (monitor.IsCanceled)
                            {
                                return OperationResult.Canceled();
                            }
                            
                            plane.Bounds.PixelSizeY = plane.Bounds.PixelSizeX; // old eval doesn't like anisotropic pixels
                            evaluator.AddPixels(plane);
                            monitor.Worked();

                            if (monitor.IsCanceled)
                            {
                                return OperationResult.Canceled();
                            }
                        }
                        finally
                        {
                            plane = null;
                        }
                    }
                }
            }

            // One evaluation with weight 1 is aggregated, covering all planes read.
            aggregator.Aggregate(new[] {evaluator.GetEvaluation<T>()}, 1);
            return OperationResult.Ok();
        }

        /// <summary>
        /// Follows the same plane loop as the auto-threshold path, but always takes the range from
        /// the channel settings and reads at full resolution.
        /// </summary>
        private static OperationResult EvaluateColorRangeBasedHistogram(LegacyEvaluationRequest request,
            IImageEvaluationAggregator<T> aggregator, IProgressMonitor monitor)
        {
            PixelSize size = ((ImageEvaluationStorage) request.Storage).Extent.PixelSize;
            PixelType type = ((ImageEvaluationStorage) request.Storage).Extent.PixelType;

            if (!AnalysisValidation.CheckChannel((ImageEvaluationStorage) request.Storage, request.Channel))
                return OperationResult.Error("no channel");

            ChannelSettings ticSet = request.Storage.GetChannelSettings(request.Channel);

            // For integer types this range can be narrower than the type's full range.
            Extrema extrema = new Extrema {Minimum = ticSet.RangeMin, Maximum = ticSet.RangeMax};
            if (extrema.Minimum > extrema.Maximum)
                return OperationResult.Error("invalid range");

            request.EvaluatorId = ImageEvaluationIdentifiers.HistogramEvaluatorID;
            request.Settings =
            [
                HistogramSettings.FromExtrema(extrema, request.Extent.PixelType)
            ];

            var evaluator = new LegacyHistogramCalculator(type, extrema.Minimum, extrema.Maximum);
            Bounds4D bounds = request.Extent.CroppedBounds;
            Rectangle boundingRect = bounds.Bounds2D;

            Bounds4D usableBounds = VoxelStorageUtil.GetUsableDataBoundsForChannel(request.Storage, request.Channel);
            Rectangle boundingRectUnShifted = usableBounds.Bounds2D;

            monitor.BeginTask("Process block", request.Extent.CroppedBounds.SizeT * request.Extent.CroppedBounds.SizeZ * 2);
            for (int t = request.Extent.CroppedBounds.T1; t <= request.Extent.CroppedBounds.T2; ++t)
            {
                for (int z = request.Extent.CroppedBounds.Z1; z <= request.Extent.CroppedBounds.Z2; ++z)
                {
                    if (monitor.IsCanceled)
                    {
                        return OperationResult.Canceled();
                    }
                    else
                    {
                        ProcessingBlock plane = null;

                        try
                        {
                            // A zoom of 1 reads the plane at its original size, whatever its area.
                            plane = ReadPlane(request, boundingRectUnShifted, boundingRect, t, z, 1,
                                new SubProgressMonitor(monitor, 1));
                            if (monitor.IsCanceled)
                            {
                                return OperationResult.Canceled();
                            }
                            
                            plane.Bounds.PixelSizeY = plane.Bounds.PixelSizeX; // old eval doesn't like anisotropic pixels
                            evaluator.AddPixels(plane);
                            monitor.Worked();

                            if (monitor.IsCanceled)
                            {
                                return OperationResult.Canceled();
                            }
                        }
                        finally
                        {
                            plane = null;
                        }
                    }
                }
            }

            aggregator.Aggregate(new T[]{evaluator.GetEvaluation<T>()}, 1);
            return OperationResult.Ok();
        }

        /// <summary>
        /// Runs the statistics filter plane by plane, downscaled by the global zoom, and aggregates
        /// each plane's result weighted by its voxel count. Deep stacks are thinned in z.
        /// </summary>
        private static OperationResult EvaluateMean(LegacyEvaluationRequest request,
            IImageEvaluationAggregator<T> aggregator,
            IProgressMonitor monitor)
        {
            var imageEvaluationFilterDescriptor =
                ProcessingRegistry.Registry().GetProcessingObjectDescriptor(ImageEvaluationIdentifiers
                    .StatisticsEvaluatorID);
            if (imageEvaluationFilterDescriptor == null)
                throw (new Exception("Necessary evaluator could not be loaded"));

            var imageEvaluationFilter =
                imageEvaluationFilterDescriptor.CreateInstance(request.Settings) as ImageEvaluationFilter;
            if (imageEvaluationFilter == null)
                throw (new Exception("Necessary evaluator could not be loaded"));

            // Unlike the other paths, a missing evaluator throws before the channel is checked.
            if (!AnalysisValidation.CheckChannel((ImageEvaluationStorage) request.Storage, request.Channel))
                return OperationResult.Error("no channel");

            Bounds4D bounds = request.Extent.CroppedBounds;
            Rectangle boundingRect = bounds.Bounds2D;
            Bounds4D usableBounds = VoxelStorageUtil.GetUsableDataBoundsForChannel(request.Storage, request.Channel);
            Rectangle boundingRectUnShifted = usableBounds.Bounds2D; 

            var zoom = GetGlobalZoom(boundingRect);

            boundingRect.Zoom(zoom);
            boundingRectUnShifted.Zoom(zoom);
            
            monitor.BeginTask("Process block", request.Extent.CroppedBounds.SizeT * request.Extent.CroppedBounds.SizeZ * 2);
            // Stacks deeper than 100 planes use a step of SizeZ / 100 in integer division. For 250
            // planes the step is 2, so Z1, Z1 + 2 and so on are read. For 199 planes the step
            // stays 1.
            var zInc = 1;
            if ( request.Extent.CroppedBounds.SizeZ > 100 )
            {
                zInc = (int)(request.Extent.CroppedBounds.SizeZ / 100);                
            }
            for (int t = request.Extent.CroppedBounds.T1; t <= request.Extent.CroppedBounds.T2; ++t)
            {
                for (int z = request.Extent.CroppedBounds.Z1; z <= request.Extent.CroppedBounds.Z2; z += zInc)
                {
                    if (monitor.IsCanceled)
                    {
                        return OperationResult.Canceled();
                    }
                    
                    ProcessingBlock plane = null;

                    try
                    {
                        plane = ReadPlane(request, boundingRectUnShifted, boundingRect, t, z, zoom, new SubProgressMonitor(monitor, 1));
                        if (monitor.IsCanceled)
                        {
                            return OperationResult.Canceled();
                        }
                        
                        T[] evaluationResults = imageEvaluationFilter
                            .ProcessBlock(plane, plane.Bounds, new SubProgressMonitor(monitor, 4))
                            ?.OfType<T>().ToArray();
                        if (monitor.IsCanceled)
                        {
                            return OperationResult.Canceled();
                        }

                        // Weighting by plane.Volume lets zoomed and full-size planes contribute in
                        // proportion to the voxels actually read.
                        aggregator.Aggregate(evaluationResults, plane.Volume);
                        monitor.Worked();
                    }
                    finally
                    {
                        plane = null;
                    }
                }
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// Returns a scale factor that brings the rectangle's area down to at most one million
        /// pixels, keeping both sides at least 10 pixels.
        /// </summary>
        private static double GetGlobalZoom(Rectangle boundingRect)
        {
            // The area is computed in long so that large rectangles cannot overflow int.
            long area = ((long) boundingRect.Width) * boundingRect.Height;
            const int maxArea = 1000 * 1000;
            if (area <= maxArea)
                return 1;
            // Example: 4000 × 4000 has an area of 16,000,000, so the factor is sqrt(1/16) = 0.25,
            // giving 1000 × 1000.
            double factor = Math.Sqrt(((double) maxArea) / area);
            // The side guards can raise the factor. For 1,000,000 × 2, the factor starts at about
            // 0.707, the height scales to about 1.41, and the factor becomes 5 so the height
            // reaches 10.
            if (factor * boundingRect.Width < 10)
                factor *= 10.0 / (factor * boundingRect.Width);
            if (factor * boundingRect.Height < 10)
                factor *= 10.0 / (factor * boundingRect.Height);
            return factor;
        }

        /// <summary>
        /// Allocates a buffer for the zoomed target rectangle and fills it from offset 0 with the
        /// given frame and plane. scopeBounds is the channel's usable area, scaled by the same
        /// zoom.
        /// </summary>
        private static ProcessingBlock ReadPlane(LegacyEvaluationRequest request, Rectangle scopeBounds, Rectangle bounds, int frame, int plane, double zoom, IProgressMonitor monitor)
        {
            ProcessingBlock processingBlock = InitPlane(request, bounds, frame, plane, zoom);

            request.Storage.ReadZoomedChannel(scopeBounds, bounds, processingBlock.Buffer, 0, 
                frame, plane, request.Channel, BorderHandlingMode.Nearest);

            return processingBlock;
        }

        private static ProcessingBlock InitPlane(LegacyEvaluationRequest request, Rectangle bounds, int frame, int plane, double zoom)
        {
            // The count is an int product, and the buffer length follows the already zoomed
            // rectangle.
            int voxelCount = bounds.Width * bounds.Height;
            Array buffer;

            switch (request.Storage.Extent.PixelType)
            {
                case PixelType.UInt8:
                    buffer = new byte[voxelCount];
                    break;
                case PixelType.UInt16:
                    buffer = new ushort[voxelCount];
                    break;
                case PixelType.UInt32:
                    buffer = new uint[voxelCount];
                    break;
                case PixelType.Float32:
                    buffer = new float[voxelCount];
                    break;
                default:
                    throw new Exception("Invalid pixel type");
            }
            
            // System.Drawing Rectangle.Right and Bottom lie one past the last column and row, so 1
            // is subtracted. The x and y pixel sizes are divided by the zoom, so a zoom of 0.25
            // makes each pixel four times larger. Z is one plane, so its size is unchanged.
            return new ProcessingBlock
            {
                Bounds = new BlockBounds
                {
                    X1 = bounds.Left,
                    X2 = bounds.Right - 1,
                    Y1 = bounds.Top,
                    Y2 = bounds.Bottom - 1,
                    Z1 = plane,
                    Z2 = plane,
                    T = frame,
                    PixelSizeX = request.Storage.Extent.PixelSize.X / zoom,
                    PixelSizeY = request.Storage.Extent.PixelSize.Y / zoom,
                    PixelSizeZ = request.Storage.Extent.PixelSize.Z
                },
                Type = request.Storage.Extent.PixelType,
                Buffer = buffer,
            };
        }

        #endregion
    }
}
