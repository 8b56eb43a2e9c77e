using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.Micro.Imaging.Diagnostics
{
    /// <summary>
    /// Represents an exponential moving average class.<br />
    /// See: https://en.wikipedia.org/wiki/Exponential_smoothing
    /// </summary>
    public class ExponentialMovingAverage : IExponentialMovingAverage
    {
        // the data point range within the exponential moving average has an influence.
        // this is not the nth data point!
        // Has the unit milli second.
        private readonly int periodRange;

        //average time
        // corresponds to paper: Yt=SUM(αXt*(1-α))^t)
        private EMAValue ema;
        // the maximal data point with time point.
        private EMAValue maxValue = new EMAValue(TimeSpan.Zero, 0);
        // the minimal data point with time point
        private EMAValue minValue = new EMAValue(TimeSpan.Zero, double.MaxValue);

        /// <param name="startTime"> the initial ema value has this time point and the data maximum and data minimum are calculated from this time point</param>
        public ExponentialMovingAverage(int periodRange, TimeSpan startTime, IEnumerable<double> data)
        {
            // periodRange is a time constant in milliseconds and divides the elapsed time, so zero
            // gives NaN or infinite exponents.
            this.periodRange = periodRange;
            // data must hold at least one value, because Average, Max and Min throw on an empty
            // sequence.
            Init(startTime, data);
        }

        public EMAValue EMAValue
        {
            get
            {
                return ema;
            }
        }

        public EMAValue MaxValue
        {
            get
            {
                return maxValue;
            }
        }

        public EMAValue MinValue
        {
            get
            {
                return minValue;
            }
        }

        public virtual double Calculate(in TimeSpan timePoint, double dataPoint)
        {
            
            // Max and min are tracked over every raw data point and are never smoothed.
            if (dataPoint > maxValue.Value)
            {
                maxValue = new EMAValue(timePoint, dataPoint);
            }
            if (dataPoint < minValue.Value)
            {
                minValue = new EMAValue(timePoint, dataPoint);
            }
            double timePassed = (timePoint - ema.TimePoint).TotalMilliseconds;
            // The weight grows with the time since the last point; for example 1000 ms passed with
            // periodRange 1000 gives 1 - e^-1, about 0.63.
            double weightingFactor = 1d - Math.Exp(-timePassed/periodRange);
            // A time point earlier than the last one makes the weight negative and extrapolates
            // away from the data point.
            double emaValue = (weightingFactor * dataPoint) + ((1d-weightingFactor) * ema.Value);
            ema = new EMAValue(timePoint, emaValue);
            return emaValue;
        }
        private void Init(TimeSpan startTime, IEnumerable<double> data)
        {
            ema = new EMAValue(startTime, data.Average());
            maxValue = new EMAValue(startTime, data.Max());
            minValue = new EMAValue(startTime, data.Min());
        }
    }
}
