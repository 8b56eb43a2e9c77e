/*
 * Runs image evaluations such as extrema and histograms over an EvaluationRequest and grades
 * blocks by intensity variation. CalculateHistogram uses fixed full ranges for 8- and 16-bit
 * components and otherwise runs an extrema pass first. It then turns each extrema result into
 * histogram settings and runs the histogram pass, reusing the same request by overwriting its
 * EvaluatorId and Settings. Evaluate connects an ImageEvaluator and a SpiralStrategy, sizes them
 * from DetermineEvaluationSettings and runs the strategy over the request's extent.
 * GetSuitableEvaluationMode compares a sub-sampled block variance with a threshold for each
 * component type.
 */
using calnera.analysis.core;
using calnera.analysis.preferences;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;
using System;
using System.Linq;

namespace calnera.analysis.imageEvaluation {
    public static class ImageEvaluatorUtil {
        /// <summary>
        /// Changes the request: on return its EvaluatorId and Settings belong to the histogram
        /// pass. Returns null if the extrema pass is canceled or yields null. Progress is one unit
        /// for 8- and 16-bit data and two units otherwise, one for each pass.
        /// </summary>
        public static Histogram[] CalculateHistogram(EvaluationRequest request, IProgressMonitor monitor) {
            Extrema[] extrema;
            PixelType type = request.Extent.PixelType.Info().ComponentType;
            switch (type) {
                case PixelType.Uint8:
                    monitor.BeginTask(monitor.Task, 1);
                    // A single extrema entry yields exactly one histogram settings entry below.
                    extrema = new Extrema[] { new Extrema() { Minimum = 0, Maximum = 0xFF } };
                    break;
                case PixelType.Uint16:
                    monitor.BeginTask(monitor.Task, 1);
                    extrema = new Extrema[] { new Extrema() { Minimum = 0, Maximum = 0xFFFF } };
                    break;
                default:
                    // Determine extrema
                    monitor.BeginTask(monitor.Task, 2);
                    request.EvaluatorId = ImageEvaluationIdentifiers.ExtremaEvaluatorID;
                    request.Settings = new IProcessingSettings[] { ProcessingSettings.Empty };
                    extrema = Evaluate<Extrema>(request, new SubProgressMonitor(monitor, 1));
                    if (monitor.IsCanceled || extrema == null)
                        return null;
                    break;
            }
            // Determine histogram
            request.EvaluatorId = ImageEvaluationIdentifiers.HistogramEvaluatorID;
            // Builds one HistogramSettings per extrema element, so the number of histogram results
            // follows the number of extrema results.
            request.Settings = extrema.Select(ex => HistogramSettings.FromExtrema(ex, request.Extent.PixelType)).ToArray();
            return Evaluate<Histogram>(request, new SubProgressMonitor(monitor, 1));
        }

        /// <summary>
        /// Creates an aggregator for T from the factory, lets the evaluation fill it, and returns
        /// its aggregated array.
        /// </summary>
        public static T[] Evaluate<T>(EvaluationRequest request, IProgressMonitor monitor) where T : ImageEvaluation {
            IImageEvaluationAggregator<T> aggregator = ImageEvaluationAggregatorFactory.Create<T>();
            Evaluate<T>(request, aggregator, monitor);
            return aggregator.GetEvaluation();
        }

        /// <summary>
        /// The strategy and evaluator are fully configured before Run, which is the only step that
        /// reads data; monitor.Done runs even after cancellation.
        /// </summary>
        public static void Evaluate<T>(EvaluationRequest request, IImageEvaluationAggregator<T> aggregator, IProgressMonitor monitor) where T : ImageEvaluation {
            ImageEvaluator<T> evaluator = new ImageEvaluator<T>(request, aggregator);
            SpiralStrategy strategy = new SpiralStrategy();
            strategy.PerformPlaneWise = request.EvaluationFlags.HasFlag(ProcessingFlags.PlaneWise);
            // The request's own scenario sets the target volume, the intensity mode and the
            // maximum tile width.
            request.DetermineEvaluationSettings(out long voxelCount, out int tileWidth, out EvaluationIntensityMode mode);
            evaluator.RequiredVolume = voxelCount;
            evaluator.IntensityMode = mode;
            strategy.MaxTileWidth = tileWidth;

            // points to agregate for suitable evaluation mode detection
            EvaluationRequest.DetermineEvaluationSettings(request.Extent, EvaluationScenario.Medium, out voxelCount, out _, out _);
            // The Medium and Complete target counts are always computed, whatever scenario the
            // request holds, and serve as reference volumes for the Normal and Low modes.
            evaluator.RequiredNormalVolume = voxelCount;
            EvaluationRequest.DetermineEvaluationSettings(request.Extent, EvaluationScenario.Complete, out voxelCount, out _, out _);
            evaluator.RequiredLowVolume = voxelCount;
            strategy.Run(evaluator, request.Extent, request.EvaluationFlags, monitor);
            monitor.Done();
        }

        /// <summary>
        /// Unknown pixel types give None. Thresholds are 5 for Uint8, 50 for Uint16 and 500 for
        /// Uint32; any other non-Float type keeps 5. Float uses double.Epsilon, so almost any
        /// nonzero spread counts as Normal. For example, a Uint16 block with variance 30 is not
        /// above 50 but above 0, so it gives Low.
        /// </summary>
        public static EvaluationIntensityMode GetSuitableEvaluationMode(ProcessingBlock block) {
            if (block.Type == PixelType.Unknown)
                return EvaluationIntensityMode.None;

            double threshold = 5.0;
            // The accessor is disposed by the using block; GetBlockVariance initializes it on the
            // block buffer.
            using (var accessor = ManagedPixelDataAccessor.CreateAccessor(block.Type, PixelDataAccess.MaxComponent, 0)) {
                double variance = GetBlockVariance(block, accessor);
                switch (block.Type.Info().ComponentType) {
                    case PixelType.Uint8:
                        threshold = 5.0;
                        break;
                    case PixelType.Uint16:
                        threshold = 50.0;
                        break;
                    case PixelType.Uint32:
                        threshold = 500;
                        break;
                    case PixelType.Float:
                        threshold = double.Epsilon;
                        break;
                }

                if (variance > threshold)
                    return EvaluationIntensityMode.Normal;
                if (variance > 0)
                    return EvaluationIntensityMode.Low;
                return EvaluationIntensityMode.None;
            }
        }

        /// <summary>
        /// Samples every second voxel along X, Y and Z and returns the population variance as mean
        /// of squares minus squared mean. Indexing treats X as fastest and Z as slowest. A 5×5×1
        /// block samples x and y in {0,2,4} at z 0, which is 9 voxels. Samples 2 and 4 give mean 3
        /// and mean of squares 10, so the variance is 1.
        /// </summary>
        public static double GetBlockVariance(ProcessingBlock block, IManagedPixelDataAccessor accessor) {
            accessor.Init(block.Buffer);
            double variance = 0.0;
            double avg = 0;
            int count = 0;
            for (int x = 0; x < block.Bounds.SizeX; x += 2) {
                for (int y = 0; y < block.Bounds.SizeY; y += 2) {
                    for (int z = 0; z < block.Bounds.SizeZ; z += 2) {
                        double pix = accessor.GetValue(x + block.Bounds.SizeX * (y + block.Bounds.SizeY * z));
                        variance += pix * pix;
                        avg += pix;
                        count++;
                    }
                }
            }

            // Any zero-sized axis leaves count at 0, which is reported as no variation.
            if (count == 0)
                return 0.0;
            avg /= count;
            return variance / count - avg * avg;
        }
    }
}
