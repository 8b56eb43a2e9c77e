/*
 * Merges per-block histograms channel by channel, widening the extrema and summing bin frequencies
 * into the first array received.
 */
using System;

namespace calnera.processing.data
{
    public class HistogramAggregator : ImageEvaluationAggregatorBase<Histogram>
    {
        Histogram[]? m_evaluation = null;

        public override void Aggregate(Histogram[] evaluation, long voxelCount)
        {
            base.Aggregate(evaluation, voxelCount);

            // Vanilla aggregation is just adding it to the building histogram.
            // This can take a lot of memory.

            if (m_evaluation == null)
            {
                // Keeps the caller's first array itself and adds later blocks into it, so that
                // array's contents change.
                m_evaluation = evaluation;
            }
            else 
            {
                for (int c = 0; c < evaluation.Length; ++c)
                {
                    m_evaluation[c].Minimum = Math.Min(m_evaluation[c].Minimum, evaluation[c].Minimum);
                    m_evaluation[c].Maximum = Math.Max(m_evaluation[c].Maximum, evaluation[c].Maximum);

                    // Sums only the bins both histograms share; for example, with 128 stored bins
                    // and 256 incoming bins, the last 128 incoming bins are dropped.
                    var bins = Math.Min(m_evaluation[c].NumberOfBins, evaluation[c].NumberOfBins);
                    for (int b = 0; b < bins; ++b)
                    {
                        m_evaluation[c].Frequencies[b] += evaluation[c].Frequencies[b];
                    }
                }
            }
        }

        public override Histogram[] GetEvaluation()
        {
            if(m_evaluation == null) 
            {
                // When nothing has been aggregated, the result is one empty histogram with NaN
                // extrema and zero bins.
                return [new Histogram()
            {
                Minimum = double.NaN,
                Maximum = double.NaN,
                NumberOfBins = 0,
                Frequencies = Array.Empty<long>()
            }];
            }
            return m_evaluation;
        }
    }
}
