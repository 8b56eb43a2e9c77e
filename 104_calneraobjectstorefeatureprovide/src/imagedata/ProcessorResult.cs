/*
 * Carries raw accumulations and derives from them the mean, the sample standard deviation, and the
 * mean divided by that deviation.
 */
using System;

namespace calnera.objectstore.featureprovider.imagedata
{
    public class ProcessorResult
    {
        public double Min { get; init; }
        public double Max { get; init; }
        public double Sum { get; init; } = 0.0;
        public double SumSquared { get; init; } = 0.0;
        public long Count { get; init; } = 0;

        public (double mean, double stdDev, double RSD) GetStatistics()
        {
            // A zero count yields three zeros rather than dividing by zero.
            if (Count <= 0)
            {
                return (0.0, 0.0, 0.0);
            }

            // Values 2 and 4 give Sum 6, SumSquared 20 and Count 2, so this is 20 - 36/2 = 2;
            // stdDev is sqrt(2/1) ≈ 1.414, mean is 3 and the third value is 3/1.414 ≈ 2.12.
            var squared = SumSquared - (Sum * Sum) / Count;
            var stdDev =  Count > 1 ? Math.Sqrt(squared / (Count - 1)) : 0.0;
            var mean = (Sum / Count);
            var rsd = stdDev > 0 ? mean / stdDev : 0.0;

            return (mean, stdDev, rsd);
        }
    }
}
