/*
 * Holds a mutable float value per axis, with component-wise comparison, formatting, and + and -
 * operators that return new instances.
 */
using System;

namespace calnera.data.transformation.geometry
{
    public class TripletFloat
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public TripletFloat()
        {
        }

        public TripletFloat(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public bool EqualsTriplet(TripletFloat triplet)
        {
            // float.Equals treats NaN as equal to NaN and has no tolerance. A null argument throws
            // NullReferenceException.
            return X.Equals(triplet.X) &&
                    Y.Equals(triplet.Y) &&
                    Z.Equals(triplet.Z);
        }

        public override string ToString()
        {
            // Uses the current culture for number formatting because no provider is given.
            return string.Format("x:{0}, y:{1}, z:{2}", X, Y, Z);
        }

        public string ToString(string unit)
        {
            return string.Format("x:{0}{3}, y:{1}{3}, z:{2}{3}", X, Y, Z, unit);
        }

        #region operators

        /// <summary>
        /// Float sums and differences round to float precision; both operands stay unchanged.
        /// </summary>
        public static TripletFloat operator +(TripletFloat t1, TripletFloat t2) { return new TripletFloat(t1.X + t2.X, t1.Y + t2.Y, t1.Z + t2.Z); }
        public static TripletFloat operator -(TripletFloat t1, TripletFloat t2) { return new TripletFloat(t1.X - t2.X, t1.Y - t2.Y, t1.Z - t2.Z); }

        #endregion
    }
}
