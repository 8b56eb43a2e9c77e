using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Imaging.Diagnostics
{
    /// <summary>
    /// https://de.wikipedia.org/wiki/Gleitender_Mittelwert
    /// </summary>
    public class RollingStatistics : IRollingStatistic
    {
        // n*itemHeight is the window in which the values should be considered for average/variance/standard deviation calculation.
        private int windowSize;
        private double average;
        private double variance;
        private double stddev;
        private Queue<double> dataWindow;
        // the stopwatch timestamp of the last update
        private long lastUpdate;
        private int periodRange;

        public RollingStatistics(IEnumerable<double> values, int periodRange = 1000)
        {
            // periodRange is in milliseconds and limits how often the statistics are recomputed.
            this.periodRange = periodRange;
            dataWindow = new Queue<double>(values);
            // The window keeps this size because each Update removes one value and adds one value.
            windowSize = values.Count();
            average = values.Average();
            // values must hold at least one item or Average throws; with exactly one item the
            // sample variance divides by zero.
            variance = CalculateVariance(values, average);
            stddev = Math.Sqrt(variance);
            lastUpdate = System.Diagnostics.Stopwatch.GetTimestamp();
        }
        /// <summary>
        /// Gets the average value in the rolling window.
        /// </summary>
        public double Average
        {
            get { return average; }
        }
        /// <summary>
        /// Gets the variance within the rolling window.
        /// </summary>
        public double Variance
        {
            get { return variance; }
        }
        /// <summary>
        /// Gets the standard deviation of the data within the rolling window.
        /// </summary>
        public double Stddev
        {
            get { return stddev; }
        }

        public int WindowSize
        {
            get
            {
                return windowSize;
            }
        }

        /// <summary>
        /// Updates the rolling statistics.
        /// </summary>
        /// <remarks>
        /// Average, variance and standard deviation are recalculated only when more than periodRange milliseconds have passed since the last recalculation.
        /// </remarks>
        public virtual void Update(TimeSpan timePoint, double rightValue)
        {
            // Dequeue throws when the window was built from an empty sequence.
            dataWindow.Dequeue();
            dataWindow.Enqueue(rightValue);
            long currentTimePoint = System.Diagnostics.Stopwatch.GetTimestamp();
            // Example: 1.5 seconds of elapsed stopwatch ticks is 1500 ms, which exceeds the
            // default of 1000 and triggers a recompute.
            if (TimeSpan.FromSeconds((currentTimePoint - lastUpdate) / (double)System.Diagnostics.Stopwatch.Frequency).TotalMilliseconds > periodRange)
            {
                lastUpdate = currentTimePoint;
                average = dataWindow.Average();
                variance = CalculateVariance(dataWindow, average);
                stddev = Math.Sqrt(variance);
            }
        }

        //https://de.wikipedia.org/wiki/Stichprobenvarianz
        private static double CalculateVariance(IEnumerable<double> values, double average)
        {
            if(values == null) { return 0; }

            double sum = 0;
            foreach (var value in values)
            {
                sum += Math.Pow(value - average, 2);
            }
            // Divides by n - 1 for the sample variance; for example, values 2 and 4 give ((1+1)/1)
            // = 2.
            return sum / (values.Count() - 1);
        }
    }
}
