/*
 * Holds three mutable bool values, one per axis, with component-wise comparison and text
 * formatting.
 */
using System;

namespace calnera.data.transformation.geometry
{
    public class TripletBool
    {
        public bool X { get; set; }
        public bool Y { get; set; }
        public bool Z { get; set; }

        public TripletBool()
        {
        }

        public TripletBool(bool x, bool y, bool z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Compares component by component. == and Equals(object) are not overridden here, so they
        /// compare references. A null argument throws NullReferenceException.
        /// </summary>
        public bool EqualsTriplet(TripletBool triplet)
        {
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
            // The unit follows each value, so (true, false, true) with "!" gives x:True!,
            // y:False!, z:True!.
            return string.Format("x:{0}{3}, y:{1}{3}, z:{2}{3}", X, Y, Z, unit);
        }
        
    }
}
