using System;
namespace Zenlelio.Micro.Imaging.Diagnostics
{
    /// <summary>
    /// The ExponentialMovingAverageDecorator can perform special actions dependent on the calculated ema.
    /// These actions are implemented by the derived classes.
    /// </summary>
    public abstract class ExponentialMovingAverageDecorator : IExponentialMovingAverage
    {
        /// <summary>
        /// May be null; Calculate handles that, but the value properties then throw.
        /// </summary>
        protected IExponentialMovingAverage exponentialMovingAverage;

        /// <param name="exponentialMovingAverage">the decorated exponential moving average; if it is null, Calculate returns 0</param>
        public ExponentialMovingAverageDecorator(IExponentialMovingAverage exponentialMovingAverage)
        {
            this.exponentialMovingAverage = exponentialMovingAverage;
        }

        public EMAValue EMAValue
        {
            get
            {
                // Forwards to the decorated average without a null check.
                return exponentialMovingAverage.EMAValue;
            }
        }

        public EMAValue MaxValue
        {
            get
            {
                return exponentialMovingAverage.MaxValue;
            }
        }

        public EMAValue MinValue
        {
            get
            {
                return exponentialMovingAverage.MinValue;
            }
        }

        public virtual double Calculate(in TimeSpan timePoint, double dataPoint)
        {
            // With no decorated average, 0 is returned and no state changes.
            if (exponentialMovingAverage == null)
            {
                return 0;
            }
            return exponentialMovingAverage.Calculate(in timePoint, dataPoint);
        }
    }
}
