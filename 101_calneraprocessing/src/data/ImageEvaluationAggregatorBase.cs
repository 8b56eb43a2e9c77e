/*
 * Base for the aggregators: it sums voxel counts across Aggregate calls and computes sample
 * variance and standard deviation from running sums.
 */
using System;

namespace calnera.processing.data
{
    public abstract class ImageEvaluationAggregatorBase<T> : IImageEvaluationAggregator<T> where T : ImageEvaluation
    {
        protected long m_aggregationCount;

        public abstract T[] GetEvaluation();

        public virtual void Aggregate(T[] evaluation, long voxelCount)
        {
            m_aggregationCount += voxelCount;
        }

        public long GetVoxelCount()
        {
            return m_aggregationCount;
        }

        /// <summary>
        /// Computes sample variance from a sum and a sum of squares; for example, values 1, 2 and 3
        /// give (14 - 36 / 3) / 2 = 1. A count of one or less, or a negative or NaN numerator,
        /// returns 0.
        /// </summary>
        public static double GetVariance(double sum, double squaredSum, long voxelCount)
        {
            var numerator = squaredSum - sum * sum / voxelCount;
            if (voxelCount <= 1 || !(numerator > 0))
            {
                // degenerated case
                return 0;
            }

            return numerator / (voxelCount - 1);
        }

        public static double GetSD(double sum, double squaredSum, long voxelCount)
        {
            return Math.Sqrt(GetVariance(sum, squaredSum, voxelCount));
        }
    }
}
