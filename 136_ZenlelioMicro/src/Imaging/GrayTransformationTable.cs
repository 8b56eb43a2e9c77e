using System;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Base class for gray scale transformation tables.
    /// </summary>
    public abstract class GrayTransformationTable : BindableObject
    {
        private double low;

        /// <summary>
        /// Gets the lower end of the input range.
        /// </summary>
        public double Low
        {
            get { return low; }
            set
            {
                if (low != value)
                {
                    low = value;
                    // The table is cleared before change notification, so listeners that read
                    // Values receive a freshly calculated table.
                    InvalidateTable();
                    OnPropertyChanged("Low");
                    OnPropertyChanged("Values");
                    SetModified();
                }
            }
        }

        private double high;

        /// <summary>
        /// Gets the upper end of the input range.
        /// </summary>
        public double High
        {
            get { return high; }
            set
            {
                if (high != value)
                {
                    high = value;
                    InvalidateTable();
                    OnPropertyChanged("High");
                    OnPropertyChanged("Values");
                    SetModified();
                }
            }
        }

        private double gamma;

        /// <summary>
        /// Gets the gamma value, which defines the slope of the transition between Low and High.
        /// </summary>
        public double Gamma
        {
            get { return gamma; }
            set
            {
                if (gamma != value)
                {
                    gamma = value;
                    InvalidateTable();
                    OnPropertyChanged("Gamma");
                    OnPropertyChanged("Values");
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Subclasses must drop their cached lookup table here. The next read of Values then
        /// recalculates it.
        /// </summary>
        protected abstract void InvalidateTable();

        protected GrayTransformationTable()
            : this(0, 1, 1)
        {
        }

        /// <summary>
        /// Sets the fields directly, which skips invalidation, notification and SetModified during
        /// construction.
        /// </summary>
        protected GrayTransformationTable(double low, double high, double gamma)
        {
            this.low = low;
            this.high = high;
            this.gamma = gamma;
        }

        /// <summary>
        /// Checks if this instance defines the same transformation as the specified parameters.
        /// </summary>
        public bool Match(double low, double high, double gamma)
        {
            // Each parameter is compared with an absolute tolerance of 1e-5.
            return
                (Math.Abs(this.low - low) < 0.00001)
                && (Math.Abs(this.high - high) < 0.00001)
                && (Math.Abs(this.gamma - gamma) < 0.00001);
        }

        /// <summary>
        /// Computes the parameter that controls the amount of toe slope adjustment required so that:
        /// (1) tonal values between 0 and 1 don't change
        /// (2) the mapped density range has a slope of 1
        /// </summary>
        ///<remarks>
        /// The value of the parameter is returned by this function using an iterative approach.
        /// </remarks>
        protected double GetParameterForToeSlopeAdjustment(double gamma)
        {
            // Optimize for some simple cases 
            if (Math.Abs(gamma - 0.5) < 0.0001)
                return 224;

            if (Math.Abs(gamma - 0.45) < 0.0001)
                return 287.806332841221;

            // Solve for a numerically
            double param = 224.0;  // Guess
            const double loDiff = 0.000001;
            double a1 = param, a3 = param;

            double gammaSquared = gamma * gamma;
            double inverseGammaFourth = 1.0 / (gammaSquared * gammaSquared);
            // Fixed-point iteration a = (1/gamma⁴)((a + 1)^gamma - 1), starting at 224. It stops
            // when a step changes a by less than 1e-6, or after 200 steps, and then returns the
            // last estimate, whether or not it converged.
            for (int i = 0; i < 200; i++)
            {
                a1 = a3;
                a3 = inverseGammaFourth * (Math.Pow(a1 + 1.0, gamma) - 1.0);
                if (Math.Abs(a1 - a3) < loDiff)
                    break;
            }
            return a3;
        }
    }
}
