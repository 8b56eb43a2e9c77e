using System;

namespace Zenlelio.Micro.Imaging.Diagnostics
{
    /// <summary>
    /// Calculates an exponential moving average.
    /// </summary>
    public interface IExponentialMovingAverage
    {
        /// <summary>
        /// Gets the ema, max and min.
        /// </summary>
        /// <value>
        /// The ema, max and min.
        /// </value>
        EMAValue EMAValue { get; }

        /// <summary>
        /// Gets the values of the maximum EMA value.
        /// </summary>
        /// <value>
        /// The values of the maximum EMA value.
        /// </value>
        EMAValue MaxValue { get; }

        /// <summary>
        /// Gets the values of the minimum EMA value.
        /// </summary>
        /// <value>
        /// the values of the minimum EMA value.
        /// </value>
        EMAValue MinValue { get; }

        /// <summary>
        /// Adds a new data point at a given time point and returns the EMA value.
        /// </summary>
        /// <param name="timePoint">The time point.</param>
        /// <param name="dataPoint">The data point.</param>
        /// <returns></returns>
        double Calculate(in TimeSpan timePoint, double dataPoint);
    }
}
