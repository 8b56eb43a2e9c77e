/*
 * Holds a mutable int value per axis, with component-wise comparison, formatting, and + and -
 * operators that return new instances.
 */
using System;

namespace calnera.data.transformation.geometry
{
    public class TripletInt
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }

        public TripletInt()
        {
        }

        public TripletInt(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public bool EqualsTriplet(TripletInt triplet)
        {
            // Exact per-axis comparison. A null argument throws NullReferenceException, and ==
            // compares references because it is not overloaded here.
            return X.Equals(triplet.X) &&
                    Y.Equals(triplet.Y) &&
                    Z.Equals(triplet.Z);
        }

        public override string ToString()
        {
            return string.Format("x:{0}, y:{1}, z:{2}", X, Y, Z);
        }

        public string ToString(string unit)
        {
            // Example: (2, 3, 4) with unit "px" gives x:2px, y:3px, z:4px.
            return string.Format("x:{0}{3}, y:{1}{3}, z:{2}{3}", X, Y, Z, unit);
        }

        #region operators

        /// <summary>
        /// In an unchecked context overflow wraps, so int.MaxValue + 1 on an axis gives
        /// int.MinValue.
        /// </summary>
        public static TripletInt operator +(TripletInt t1, TripletInt t2) { return new TripletInt(t1.X + t2.X, t1.Y + t2.Y, t1.Z + t2.Z); }
        public static TripletInt operator -(TripletInt t1, TripletInt t2) { return new TripletInt(t1.X - t2.X, t1.Y - t2.Y, t1.Z - t2.Z); }

        #endregion
        
    }
}
