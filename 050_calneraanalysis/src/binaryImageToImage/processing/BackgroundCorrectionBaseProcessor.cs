/*
 * Provides the plumbing shared by background-correction processors. This covers input and output
 * storage and channels, and a preview mode that is active exactly when a PreviewResult is set.
 * WriteBlock copies a processed block into the output storage, translating coordinates between the
 * input and output cropped extents, and then feeds an optional MinMaxGatherer. ComputeShiftValue
 * derives one value per component from per-frame means. GetThresholdValue yields one threshold per
 * component, either from mean statistics or from a histogram run through one of the
 * HistogramThresholder algorithms. LegacyMode switches both computations to the legacy evaluators.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using calnera.analysis.binaryImageToImage.operations;
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.utils;
using calnera.analysis.imageToImage.processing;
using calnera.analysis.preferences;
using calnera.analysis.preview;
using calnera.analysis.runner;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.execution;
using calnera.processing.settings;

namespace calnera.analysis.binaryImageToImage.processing
{
    internal abstract class BackgroundCorrectionBaseProcessor : BaseProcessor, IImageToImageProcessor
    {
        public PreviewResult PreviewResult;
        public MinMaxGatherer MinMaxGatherer;

        public bool LegacyMode { get; set; }

        public bool CalculatePreview => PreviewResult != null;

        public ChannelIdentifier InputChannel { get; set; }
        public ChannelIdentifier OutputChannel { get; set; }
        public VoxelStorage InputStorage { get; set; }
        public VoxelStorage OutputStorage { get; set; }
        public string DocumentName { get; set; }

        protected void WriteBlock(ProcessingBlock block, IProgressMonitor monitor)
        {
            // Progress counts one unit per plane for each active writer. For example, storage plus
            // a gatherer on a 4-plane block gives 8 units.
            int writers = 0;
            if (OutputStorage != null)
            {
                ++writers;
            }
            if (MinMaxGatherer != null)
            {
                ++writers;
            }

            monitor.BeginTask("Writing planes", writers * block.Bounds.SizeZ);

            if (OutputStorage != null)
            {
                // The deltas map the block from the input's cropped coordinates to the output's.
                // For example, an input X1 of 0 and an output X1 of 100 shift every write by 100.
                int dx = OutputStorage.Extent.CroppedBounds.X1 - InputStorage.Extent.CroppedBounds.X1;
                int dy = OutputStorage.Extent.CroppedBounds.Y1 - InputStorage.Extent.CroppedBounds.Y1;
                int dz = OutputStorage.Extent.CroppedBounds.Z1 - InputStorage.Extent.CroppedBounds.Z1;
                int dt = OutputStorage.Extent.CroppedBounds.T1 - InputStorage.Extent.CroppedBounds.T1;

                var region = new Rectangle(block.Bounds.X1 + dx, block.Bounds.Y1 + dy, block.Bounds.SizeX, block.Bounds.SizeY);
                // The number of buffer elements in one z-plane of the block.
                int planeOffset = block.Bounds.SizeX * block.Bounds.SizeY;

                var usableDataBounds = OutputStorage.GetUsableDataBoundsForChannel(OutputChannel);
                int t = block.Bounds.T + dt;
                int offset = 0;

                for (int z = block.Bounds.Z1 + dz; z <= block.Bounds.Z2 + dz; ++z)
                {
                    // Planes outside the channel's usable Z range are skipped and not written.
                    if ((z >= usableDataBounds.Z1) && (z <= usableDataBounds.Z2))
                    {
                        OutputStorage.WriteChannelData(block.Buffer, offset, region, t, z, OutputChannel);
                    }
                    // The buffer offset advances even for skipped planes, so it stays aligned with
                    // z.
                    offset += planeOffset;
                    if (monitor.IsCanceled)
                    {
                        // On cancel, the method returns before the gatherer runs.
                        return;
                    }
                    monitor.Worked();
                }
            }

            if (MinMaxGatherer != null)
            {
                MinMaxGatherer.Gather(block, OutputChannel, new SubProgressMonitor(monitor, block.Bounds.SizeZ));
            }
        }

        protected ProcessingBlock ReadBlock(Bounds4D storageBounds, Block block, ProcessingProperties properties, IProgressMonitor monitor)
        {
            return VoxelDataLoader.ReadBlock(InputStorage, storageBounds, block, InputChannel, properties, monitor);
        }

        /// <summary>
        /// The shift for each component is the middle value of the per-frame means, so a few
        /// unusual frames barely move it.
        /// </summary>
        protected double[] ComputeShiftValue(Extent extent, IProgressMonitor monitor)
        {
            int frameCount = extent.CroppedBounds.SizeT;
            int frameOffset = extent.CroppedBounds.T1;

            var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = MaximumNumberOfThreads };
            int numberOfFrames = frameCount;
            // One list per pixel component. Component i of each frame's result is appended to list
            // i.
            var values = Enumerable.Range(0, InputChannel.PixelType.Info().ComponentCount).Select(i => new List<double>()).ToArray();

            monitor.BeginTask(numberOfFrames);
            Parallel.For(0, numberOfFrames, parallelOptions, (frame) =>
            {
                EvaluationRequest request = new EvaluationRequest(InputStorage, InputChannel, frame + frameOffset, true)
                {
                    EvaluationAmount = CalculatePreview ? EvaluationScenario.Fast : EvaluationScenario.Medium,
                    EvaluatorId = ImageEvaluationIdentifiers.StatisticsEvaluatorID,
                    Settings = new IProcessingSettings[] { ProcessingSettings.Empty }
                };

                Statistics[] result;
                if (LegacyMode)
                {
                    result = LegacyImageEvaluator<Statistics>.Evaluate(request, LegacyEvaluator.Mean, new NullProgressMonitor(monitor));
                }
                else
                {
                    result = ImageEvaluatorUtil.Evaluate<Statistics>(request, new NullProgressMonitor(monitor));
                }

                // List<T> is not thread-safe, so the parallel frames append under this lock.
                lock (values)
                {
                    for (int i = 0; i < values.Length; ++i)
                    {
                        values[i].Add(result[i].Mean);
                        monitor.Worked();
                    }
                }
            });

            foreach (var v in values)
            {
                v.Sort();
            }

            // Takes the element at Count/2 after sorting. For the means {5, 9, 7, 3}, sorted to
            // {3, 5, 7, 9}, the result is 7: the true median for odd counts, the upper middle for
            // even counts. With zero frames the lists are empty and this indexing throws.
            return values.Select(v => v[v.Count / 2]).ToArray();
        }

        /// <summary>
        /// Overwrites the request's evaluator and settings for the Mean case. Every other
        /// thresholder computes a histogram per component first.
        /// </summary>
        protected double[] GetThresholdValue(Thresholder thresholder, EvaluationRequest request, IProgressMonitor monitor)
        {
            switch (thresholder)
            {
                case Thresholder.Mean:
                    request.EvaluatorId = ImageEvaluationIdentifiers.StatisticsEvaluatorID;
                    request.Settings = new IProcessingSettings[] { ProcessingSettings.Empty };
                    return ImageEvaluatorUtil.Evaluate<Statistics>(request, new NullProgressMonitor(monitor)).Select(r => r.Mean).ToArray();
                default:
                    // Each component's histogram is thresholded independently, so the array length
                    // equals the number of histograms returned.
                    return GetHistogram(request, monitor).Select(h => GetThreshold(h, thresholder, monitor)).ToArray();
            }
        }

        private Histogram[] GetHistogram(EvaluationRequest request, IProgressMonitor monitor)
        {
            // Legacy mode uses the color-range-based histogram evaluator and takes a one-unit
            // sub-monitor.
            if (LegacyMode)
            {
                return LegacyImageEvaluator<Histogram>.Evaluate(request, LegacyEvaluator.ColorRangeBasedHistogram, new SubProgressMonitor(monitor, 1));
            }
            else
            {
                return ImageEvaluatorUtil.CalculateHistogram(request, monitor);
            }
        }

        private double GetThreshold(Histogram histogram, Thresholder thresholder, IProgressMonitor monitor)
        {
            double threshold = 0;

            // Any thresholder not listed here yields 0.
            switch (thresholder)
            {
                case Thresholder.Huang:
                    threshold = HistogramThresholder.ComputeHuang(histogram, monitor);
                    break;
                case Thresholder.Li:
                    threshold = HistogramThresholder.ComputeLi(histogram, monitor);
                    break;
                case Thresholder.Otsu:
                    threshold = HistogramThresholder.ComputeOtsu(histogram, monitor);
                    break;
                case Thresholder.Yen:
                    threshold = HistogramThresholder.ComputeYen(histogram, monitor);
                    break;
            }

            return threshold;
        }
    }
}
