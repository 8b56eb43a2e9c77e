/*
 * Runs a BinaryImageEvaluator over a request's extent with a spiral strategy, and reruns it at
 * lower intensity modes whenever a frame falls short of the required volume.
 */
using calnera.analysis.core;
using calnera.analysis.imageEvaluation;
using calnera.analysis.imageProcessing.filters;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.imageProcessing.strategies;
using calnera.analysis.imageProcessing.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.data;
using calnera.processing.settings;

namespace calnera.analysis.binaryImageEvaluation
{
    public static class BinaryImageEvaluatorUtil
    {
        #region Interface Functions
        #region Static operations

        /// <summary>
        /// Collects into a new aggregator and returns that aggregator's evaluations.
        /// </summary>
        public static T[] Evaluate<T>(BinaryEvaluationRequest request, IProgressMonitor monitor) where T : ImageEvaluation
        {
            IImageEvaluationAggregator<T> aggregator = ImageEvaluationAggregatorFactory.Create<T>();
            Evaluate(request, aggregator, monitor);
            return aggregator.GetEvaluation();
        }

        public static void Evaluate<T>(BinaryEvaluationRequest request, IImageEvaluationAggregator<T> aggregator, IProgressMonitor monitor) where T : ImageEvaluation
        {
            BinaryImageEvaluator<T> evaluator = new(request, aggregator);
            // Plane-wise traversal is enabled only when the request's flags include PlaneWise.
            SpiralStrategy strategy = new()
            {
                PerformPlaneWise = request.EvaluationFlags.HasFlag(ProcessingFlags.PlaneWise)
            };
            // The request supplies the volume each frame needs, the tile width and the starting
            // intensity mode.
            request.DetermineEvaluationSettings(out long requiredVolume, out int maxTileWidth, out var intensityMode);
            evaluator.RequiredVolume = requiredVolume;
            strategy.MaxTileWidth = maxTileWidth;
            evaluator.LowIntensityMode = intensityMode;

            bool finished = false;
            // Starting from Normal there are at most three runs: Normal, then Low, then None. A
            // LowIntensityException in None or any other mode ends the loop without rethrowing,
            // and other exceptions pass out unchanged.
            while (!finished)
            {
                try
                {
                    // Progress is reset so that each retry reports from zero.
                    monitor.SetWorkDone(0);
                    strategy.Run(evaluator, request.Extent, request.EvaluationFlags, monitor);
                    finished = true;
                }
                catch (LowIntensityException)
                {
                    switch (evaluator.LowIntensityMode)
                    {
                        case EvaluationIntensityMode.Normal:
                            evaluator.LowIntensityMode = EvaluationIntensityMode.Low;
                            break;
                        case EvaluationIntensityMode.Low:
                            evaluator.LowIntensityMode = EvaluationIntensityMode.None;
                            break;
                        default:
                            finished = true;
                            break;
                    }
                }
            }
        }

        #endregion
        #endregion
    }
}
