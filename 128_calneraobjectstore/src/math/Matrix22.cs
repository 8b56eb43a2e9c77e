/*
 * A 2×2 matrix stored row by row (m00 m01 over m10 m11), with its inverse computed as the adjugate
 * over the determinant.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace calnera.objectstore.math
{
    [DebuggerDisplay("{m00},{m01};{m10},{m11}")]
    public struct Matrix22
    {
        public double m00;
        public double m01;
        public double m10;
        public double m11;

        public Matrix22(double f00, double f01, double f10, double f11)
        {
            m00 = f00;
            m01 = f01;
            m10 = f10;
            m11 = f11;
        }


        public Matrix22 Inverse
        {
            get
            {
                // Example: (2,1;1,1) has determinant 1 and inverse (1,−1;−1,2). A zero determinant
                // gives infinite or NaN entries rather than an exception.
                var denominator = m00 * m11 - m01 * m10;
                Matrix22 m;
                m.m00 = m11 / denominator;
                m.m01 = -m01 / denominator;
                m.m10 = -m10 / denominator;
                m.m11 = m00 / denominator;
                return m;
            }
        }

        public override string ToString()
        {
            return string.Format("({0},{1};{2},{3})", this.m00, this.m01, this.m10, this.m11);
        }
    }
}
