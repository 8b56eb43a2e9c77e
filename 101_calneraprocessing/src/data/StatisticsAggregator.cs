/*
 * Merges per-block statistics into one result per channel. Each block's sum of squares is rebuilt
 * from its variance, sum and voxel count, and the sums are added across blocks. GetEvaluation then
 * derives the mean, sample variance and standard deviation from these totals and the base class's
 * voxel count.
 */
using System;
using System.Linq;

namespace calnera.processing.data
{
    public class StatisticsAggregator : ImageEvaluationAggregatorBase<Statistics>
    {
        private StatisticsAggregation[] m_aggregation = null!;

        public override void Aggregate(Statistics[] evaluation, long voxelCount)
        {
            // The first call creates the accumulators even if its voxel count is zero; later
            // arrays are matched to them by index, so they must not be longer.
            if (m_aggregation == null)
            {
                // first block
                m_aggregation = evaluation.Select(e => StatisticsAggregation.From(e, voxelCount)).ToArray();
            }
            else
            {
                // following blocks
                for (int i = 0; i < evaluation.Length; i++)
                {
                    m_aggregation[i].Aggregate(evaluation[i], voxelCount);
                }
            }

            base.Aggregate(evaluation, voxelCount);
        }

        public override Statistics[] GetEvaluation()
        {
            if (m_aggregationCount == 0 || m_aggregation == null)
            {
                // When no voxels have been aggregated, the result is one entry with every value
                // set to NaN.
                return new Statistics[] { new Statistics()
            {
                Minimum = double.NaN,
                Maximum = double.NaN,
                Mean = double.NaN,
                StandardDeviation = double.NaN,
                Sum = double.NaN,
                Variance = double.NaN
            } };
            }

            return m_aggregation.Select(a => a.Finish(m_aggregationCount)).ToArray();
        }

        private class StatisticsAggregation
        {
            public double Minimum;
            public double Maximum;
            public double Sum;
            public double SquaredSum;

            public static StatisticsAggregation From(Statistics stats, long voxelCount)
            {
                return new StatisticsAggregation()
                {
                    Minimum = stats.Minimum,
                    Maximum = stats.Maximum,
                    Sum = stats.Sum,
                    SquaredSum = GetSquaredSum(stats, voxelCount)
                };
            }

            public void Aggregate(Statistics statistics, long voxelCount)
            {
                Minimum = Math.Min(Minimum, statistics.Minimum);
                Maximum = Math.Max(Maximum, statistics.Maximum);
                Sum += statistics.Sum;
                SquaredSum += GetSquaredSum(statistics, voxelCount);
            }

            private static double GetSquaredSum(Statistics evaluation, long voxelCount)
            {
                if (voxelCount == 0)
                {
                    return 0;
                }
                // Inverts the sample variance formula: values 1, 2 and 3 have variance 1 and sum
                // 6, giving 1 × 2 + 36 / 3 = 14, which equals 1 + 4 + 9. A zero voxel count
                // contributes 0.
                return evaluation.Variance * (voxelCount - 1) + evaluation.Sum * evaluation.Sum / voxelCount;
            }

            /// <summary>
            /// aggregationCount is the total voxel count across blocks. Adding a block holding just
            /// 4 to the block above gives sum 10 and squared sum 30 over 4 voxels, so the mean is
            /// 2.5 and the variance is (30 - 25) / 3 ≈ 1.67.
            /// </summary>
            public Statistics Finish(long aggregationCount)
            {
                var variance = GetVariance(Sum, SquaredSum, aggregationCount);
                return new Statistics()
                {
                    Minimum = Minimum,
                    Maximum = Maximum,
                    Mean = Sum / aggregationCount,
                    Sum = Sum,
                    Variance = variance,
                    StandardDeviation = Math.Sqrt(variance)
                };
            }
        }
    }
}
