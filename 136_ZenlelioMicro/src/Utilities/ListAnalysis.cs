using System.Collections.Generic;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>What a list of values does from first to last.</summary>
    [Flags]
    public enum ListCategory
    {
        None = 0,

        /// <summary>All values are equal.</summary>
        HasConstantValue = 1,

        /// <summary>The values change.</summary>
        HasTrend = 2,

        /// <summary>The values change in one direction only.</summary>
        HasMonotonicTrend = 4,

        HasMonotonicIncreasingTrend = 8,

        HasMonotonicDecreasingTrend = 16,

        Ascending = HasTrend | HasMonotonicTrend | HasMonotonicIncreasingTrend,

        Descending = HasTrend | HasMonotonicTrend | HasMonotonicDecreasingTrend,
    }

    /// <summary>Classifies and fits lists of numbers.</summary>
    public static class ListAnalysis
    {
        /// <summary>
        /// Classifies the values. Steps within <paramref name="tolerance"/> count as zero. With
        /// <paramref name="monotonicOnly"/> false, a monotonic trend also needs equal steps (within the tolerance
        /// relative to the largest step), so that the list can be written as start and increment.
        /// </summary>
        public static ListCategory Analyze(this IList<double> values, double tolerance, bool monotonicOnly)
        {
            if (values == null || values.Count == 0)
            {
                return ListCategory.None;
            }

            bool increasing = true, decreasing = true, constant = true;
            double minStep = double.MaxValue, maxStep = double.MinValue;
            for (int i = 1; i < values.Count; i++)
            {
                double step = values[i] - values[i - 1];
                if (Math.Abs(step) <= tolerance)
                {
                    step = 0;
                }

                constant &= step == 0;
                increasing &= step > 0;
                decreasing &= step < 0;
                minStep = Math.Min(minStep, step);
                maxStep = Math.Max(maxStep, step);
            }

            if (constant)
            {
                return ListCategory.HasConstantValue;
            }

            var category = ListCategory.HasTrend;
            if (increasing || decreasing)
            {
                bool equalSteps = maxStep - minStep <= tolerance * Math.Max(1.0, Math.Max(Math.Abs(maxStep), Math.Abs(minStep)));
                if (monotonicOnly || equalSteps)
                {
                    category |= ListCategory.HasMonotonicTrend | (increasing ? ListCategory.HasMonotonicIncreasingTrend : ListCategory.HasMonotonicDecreasingTrend);
                }
            }

            return category;
        }

        /// <summary>The least-squares line through (index, value): { slope, intercept }.</summary>
        public static double[] LinearTrendCoefficients(this IList<double> values)
        {
            if (values == null || values.Count == 0)
            {
                throw new ArgumentException("The list must not be empty.", nameof(values));
            }

            int n = values.Count;
            if (n == 1)
            {
                return new[] { 0.0, values[0] };
            }

            double sumX = 0, sumY = 0, sumXY = 0, sumXX = 0;
            for (int i = 0; i < n; i++)
            {
                sumX += i;
                sumY += values[i];
                sumXY += i * values[i];
                sumXX += (double)i * i;
            }

            double slope = ((n * sumXY) - (sumX * sumY)) / ((n * sumXX) - (sumX * sumX));
            double intercept = (sumY - (slope * sumX)) / n;
            return new[] { slope, intercept };
        }
    }
}
