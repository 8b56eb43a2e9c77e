/*
 * Holds a mutable double value per axis, used for coordinates and pixel sizes. It offers
 * component-wise comparison, formatting, and + and - operators that return new instances.
 */
using System;

namespace calnera.data.transformation.geometry
{
    public class TripletDouble
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public TripletDouble()
        {
        }

        public TripletDouble(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// double.Equals, unlike ==, treats NaN as equal to NaN. There is no tolerance, so 0.1+0.2
        /// and 0.3 do not match. A null argument throws NullReferenceException.
        /// </summary>
        public bool EqualsTriplet(TripletDouble triplet)
        {
            return X.Equals(triplet.X) &&
                    Y.Equals(triplet.Y) &&
                    Z.Equals(triplet.Z);
        }

        /// <summary>
        /// string.Format without a provider uses the current culture, so the decimal separator may
        /// be a comma.
        /// </summary>
        public override string ToString()
        {
            return string.Format("x:{0}, y:{1}, z:{2}", X, Y, Z);
        }

        public string ToString(string unit)
        {
            // Example: (1.5, 2, 3) with unit "mm" gives x:1.5mm, y:2mm, z:3mm.
            return string.Format("x:{0}{3}, y:{1}{3}, z:{2}{3}", X, Y, Z, unit);
        }

        #region operators

        public static TripletDouble operator +(TripletDouble t1, TripletDouble t2) { return new TripletDouble(t1.X + t2.X, t1.Y + t2.Y, t1.Z + t2.Z); }
        public static TripletDouble operator -(TripletDouble t1, TripletDouble t2) { return new TripletDouble(t1.X - t2.X, t1.Y - t2.Y, t1.Z - t2.Z); }

        #endregion
    }
}
