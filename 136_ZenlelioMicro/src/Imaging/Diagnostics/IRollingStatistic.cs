using System;

namespace Zenlelio.Micro.Imaging.Diagnostics
{
    /// <summary>
    /// Defines a rolling statistic interface.
    /// </summary>
    public interface IRollingStatistic
    {
     
        /// <summary>
        /// Gets the average of the assembled data points within the time window <see cref="WindowSize"/>.
        /// </summary>
        /// <value>
        /// The average.
        /// </value>
        double Average { get; }

        /// <summary>
        /// Gets the variance of the assembled data points within the time window <see cref="WindowSize"/>.
        /// </summary>
        /// <value>
        /// The variance.
        /// </value>
        double Variance { get; }

        /// <summary>
        /// Gets the standard deviation of the assembled data points within the time window <see cref="WindowSize"/>.
        /// </summary>
        /// <value>
        /// The standard deviation.
        /// </value>
        double Stddev { get; }

        /// <summary>
        /// Gets the size of the current time window.
        /// </summary>
        /// <value>
        /// The size of the window.
        /// </value>
        int WindowSize { get; }
     
        /// <summary>
        /// Updates the specified right value.
        /// </summary>
        /// <param name="timePoint">The time point.</param>
        /// <param name="rightValue">The right value.</param>
        void Update(TimeSpan timePoint, double rightValue);

    }
}
