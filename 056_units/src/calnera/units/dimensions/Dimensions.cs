using System;

namespace calnera.units.dimensions
{
    /// <summary>
    /// This is an experimental version of a "Dimension-based design" as described in 
    /// http://www.codeproject.com/Articles/7277/Dimension-based-design
    /// There are ideas to use it for the main quantities.
    /// </summary>
    public struct Dimensions
    {
        /// <summary>
        /// Exponent of length, for example 2 for area.
        /// </summary>
        public readonly int Length;
        /// <summary>
        /// Exponent of time, for example -1 for speed.
        /// </summary>
        public readonly int Time;

        public Dimensions(int length, int time)
        {
            Length = length;
            Time = time;
        }

        /// <summary>
        /// Symbolic product of two dimensions. Dimension exponents are added.
        /// </summary>
        public static Dimensions Product(Dimensions a, Dimensions b)
        {
            return new Dimensions(a.Length + b.Length , a.Time + b.Time);
        }

        /// <summary>
        /// Symbolic ratio of two dimensions. Dimension exponents are subtracted.
        /// </summary>
        public static Dimensions Ratio(Dimensions a, Dimensions b)
        {
            return new Dimensions(a.Length - b.Length, a.Time - b.Time); 
        }

        /// <summary>
        /// Pow(Dimensions, double factor) is useful in the treatment of measures as in 'sqrt(a2)' or 'a ^ 3' etc.
        /// All exponents of the dimensions must be integer. If this is not the, then the operation will return null.
        /// </summary>
        public static Dimensions? Pow(Dimensions dimensions, double power)
        {
            // Check if the dimension exponents will be integer after Pow operation
            if (!IsValidDimension(dimensions.Length, power) || !IsValidDimension(dimensions.Time, power))
            {
                // the Dimensions struct is only valid for integer exponents (integer physical units dos not exist)
                return null;
            }

            // this operation is allowed
            return new Dimensions((int)Math.Round(dimensions.Length * power), 
              (int)Math.Round(dimensions.Time * power));
        }

        private static bool IsValidDimension(int dimension, double factor)
        {
            // Accepts products within 1E-6 of an integer; Length 2 with power 0.5 gives 1, while
            // Length 1 with power 0.5 is rejected.
            double value = dimension * factor;
            int roundedValue = (int)Math.Round(value);
            return Math.Abs(value - roundedValue) < 0.000001;
        }

        public override bool Equals(object obj)
        {
            return obj is Dimensions && (Dimensions)obj == this;
        }

        public override int GetHashCode()
        {
            // XOR makes swapped exponents collide, e.g. (1,2) and (2,1); equality still tells them
            // apart.
            return Time ^ Length;
        }
        
        public static bool operator == (Dimensions a, Dimensions b)
        {
            return a.Length == b.Length && a.Time == b.Time;
        }

        public static bool operator !=(Dimensions a, Dimensions b)
        {
            // Exact negation of operator ==.
            return a.Length != b.Length || a.Time != b.Time;
        }
    }

    /*
          unit name      symbol 
     base (primary) units
       metre                 m
       second                s

     derived (secondary) units
       hertz                Hz
       joule                J
       newton               N
       pascal               Pa
       volt                 V
       watt                 W
       lambert             Lbt
    */

    /// <summary>
    /// As described in http://www.codeproject.com/Articles/7277/Dimension-based-design
    /// base and derived (secondary) units has to be allows to check by the type safety
    /// we don't check this kind anywhere. 
    /// </summary>
    public static class KnownBaseDimensions
    {
        public static readonly Dimensions Dimensionless = new Dimensions(0, 0);
        public static readonly Dimensions Length = new Dimensions(1, 0);
        public static readonly Dimensions Time = new Dimensions(0, 1);
    }

    public static class KnownDerivedDimensions
    {
        /// <summary>
        /// Length per time: exponents 1 and -1.
        /// </summary>
        public static readonly Dimensions Speed = new Dimensions(1, -1);
        public static readonly Dimensions Area = new Dimensions(2, 0);
        public static readonly Dimensions Volume = new Dimensions(3, 0);
        /// <summary>
        /// Length per time squared: exponents 1 and -2.
        /// </summary>
        public static readonly Dimensions Acceleration = new Dimensions(1, -2);
    }
}
