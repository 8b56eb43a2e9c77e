/*
 * Picks the aggregator class that matches an evaluation type and returns it through the generic
 * interface. Matching uses the exact type, so a type derived from a listed evaluation is not
 * recognised and reaches the exception at the end.
 */
using System;

namespace calnera.processing.data
{
    public static class ImageEvaluationAggregatorFactory
    {
        /// <summary>
        /// Each branch's cast succeeds because the aggregator it creates implements the interface
        /// for that same type.
        /// </summary>
        public static IImageEvaluationAggregator<T> Create<T>() where T : ImageEvaluation
        {
            var imageEvaluationType = typeof(T);

            if (imageEvaluationType == typeof(Extrema))
            {
                return (IImageEvaluationAggregator<T>)new ExtremaAggregator();
            }
            else if (imageEvaluationType == typeof(ExtremaAndThreshold))
            {
                return (IImageEvaluationAggregator<T>)new ExtremaAndThresholdAggregator();
            }
            else if (imageEvaluationType == typeof(AdvancedNormalizationExtrema))
            {
                return (IImageEvaluationAggregator<T>)new AdvancedNormalizationExtremaAggregator();
            }
            else if (imageEvaluationType == typeof(Statistics))
            {
                return (IImageEvaluationAggregator<T>)new StatisticsAggregator();
            }
            else if (imageEvaluationType == typeof(Histogram))
            {
                return (IImageEvaluationAggregator<T>)new HistogramAggregator();
            }
            else if (imageEvaluationType == typeof(Texture2DStatistics))
            {
                return (IImageEvaluationAggregator<T>)new Texture2DStatisticsAggregator();
            }

            // Reached for any type other than the six listed above.
            throw new NotImplementedException("Unknown image evaluation");
        }
    }
}
