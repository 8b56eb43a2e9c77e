/*
 * Merges per-block extrema-and-threshold results into one entry per channel. For each channel it
 * keeps the running minimum and maximum, plus a threshold sum weighted by voxel count.
 * GetEvaluation turns that sum into a voxel-weighted mean threshold. The base class tracks the
 * total voxel count, which also decides whether anything was aggregated.
 */
using System;
using System.Linq;
using System.Runtime.Versioning;

namespace calnera.processing.data
{
    public class ExtremaAndThresholdAggregator : ImageEvaluationAggregatorBase<ExtremaAndThreshold>
    {
        /// <summary>
        /// Holds one accumulator per channel, built from the first block's array; later arrays are
        /// matched to it by index, so they must not be longer.
        /// </summary>
        private ExtremaAndSum[] m_extrema = null!;

        public override void Aggregate(ExtremaAndThreshold[] evaluation, long voxelCount)
        {
            // A first block counted with zero voxels leaves the total at zero, so the next block
            // rebuilds the accumulators from scratch.
            if (m_aggregationCount == 0 || m_extrema == null)
            {
                // first block
                m_extrema = evaluation.Select(e => ExtremaAndSum.From(e, voxelCount)).ToArray();
            }
            else
            {
                // following blocks
                for (int i = 0; i < evaluation.Length; i++)
                {
                    m_extrema[i].Aggregate(evaluation[i], voxelCount);
                }
            }

            // Adds this block's voxels to the total voxel count, even when the block's threshold
            // was NaN; the mean threshold is divided by the voxels of non-NaN blocks only.
            base.Aggregate(evaluation, voxelCount);
        }

        public override ExtremaAndThreshold[] GetEvaluation()
        {
            if (m_aggregationCount == 0 || m_extrema == null)
            {
                // When nothing has been aggregated, the result is a single entry with every value
                // set to NaN.
                return new ExtremaAndThreshold[] { new ExtremaAndThreshold()
            {
                Minimum = double.NaN,
                Maximum = double.NaN,
                Threshold = double.NaN
            } };
            }

            return m_extrema.Select(e => e.Finish(m_aggregationCount)).ToArray();
        }

        private class ExtremaAndSum
        {
            public double Minimum;
            public double Maximum;
            public double Sum;
            public long Count;

            /// <summary>
            /// Stores threshold times voxel count so that blocks are weighted by size; a NaN
            /// threshold adds nothing to the sum and counts no voxels.
            /// </summary>
            public static ExtremaAndSum From(ExtremaAndThreshold evaluation, long voxelCount)
            {
                double threshold = 0;
                if (!double.IsNaN(evaluation.Threshold))
                {
                    threshold = evaluation.Threshold * voxelCount;
                }
                return new ExtremaAndSum() { Minimum = evaluation.Minimum, Maximum = evaluation.Maximum, Sum = threshold, Count = double.IsNaN(evaluation.Threshold) ? 0 : voxelCount };
            }

            public void Aggregate(ExtremaAndThreshold evaluation, long voxelCount)
            {
                Minimum = Math.Min(Minimum, evaluation.Minimum);
                Maximum = Math.Max(Maximum, evaluation.Maximum);
                // A NaN threshold still updates the extrema but is left out of the mean. Math.Min
                // and Math.Max return NaN if either argument is NaN.
                if (double.IsNaN(evaluation.Threshold))
                {
                    return;
                }
                Sum += evaluation.Threshold * voxelCount;
                Count += voxelCount;
            }

            /// <summary>
            /// Threshold is Sum divided by Count; for example, 10 over 100 voxels and 20 over 300
            /// voxels give 7000 / 400 = 17.5. If every threshold was NaN, 0 / 0 yields NaN.
            /// </summary>
            public ExtremaAndThreshold Finish(long aggregationCount)
            {
                return new ExtremaAndThreshold()
                {
                    Minimum = Minimum,
                    Maximum = Maximum,
                    Threshold = Sum / Count
                };
            }
        }
    }
}
